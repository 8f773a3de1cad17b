/*
 * Search criteria for inspection orders, goods, users and a kiln output report; each class is a
 * plain bag of settable fields.
 */
using System;

namespace Brisalin.IBOSS.PRD.WCF.DataModels
{
    /// <summary>
    /// 盘点/检验单查询条件
    /// </summary>
    public class InCheckedEntity
    {
        public string InCheckedNo { get; set; }

        public string InCheckedName { get; set; }

        public string Remarks { get; set; }

        /// <summary>
        /// Non-nullable dates default to DateTime.MinValue when unset, so an unset bound cannot be
        /// told from one set on purpose.
        /// </summary>
        public DateTime BeginDate { get; set; }

        public DateTime EndDate { get; set; }
    }

    /// <summary>
    /// 产品查询条件
    /// </summary>
    public class GoodsEntity
    {
        /// <summary>
        /// Nullable IDs let an unset filter stay null, distinct from an ID of 0.
        /// </summary>
        public int? GoodsID { get; set; }

        public string GoodsCode { get; set; }

        public string GoodsName { get; set; }

        public string GoodsSpecification { get; set; }

        public string GoodsModel { get; set; }

        public string GoodsTypeCode { get; set; }

        public int? GlazeTypeID { get; set; }

        public string CeaseFlag { get; set; }

        public string Remarks { get; set; }

        public string ValueFlag { get; set; }
    }

    /// <summary>
    /// 用户查询条件
    /// </summary>
    public class SUserEntity
    {
        public string UserCode { get; set; }

        public string UserName { get; set; }

        public int? OrganizationID { get; set; }

        public string Remarks { get; set; }

        public string LimitMAC { get; set; }

        public string IsWorker { get; set; }

        public string IsValueFlag { get; set; }

        public string IsLocked { get; set; }
    }

    /// <summary>
    /// 窑炉产量报表查询条件
    /// </summary>
    public class RPT040104_SE
    {
        /// <summary>
        /// A plain int that reads 0 when unset, while the two time bounds below are nullable.
        /// </summary>
        public int RptSProcedureID { get; set; }

        public DateTime? CreateTimeStart { get; set; }

        public DateTime? CreateTimeEnd { get; set; }
    }
}

/*
 * Data shapes for tracked products. A ProductionDataEntity holds one product record with its
 * defects and the procedures it passed through. Each ProductionDefectEntity carries defect,
 * position, procedure and responsible-user fields plus its own DefectResponsibleEntity list, and
 * ProcedureEntity names a procedure on a production line. PDADefectData pairs product info in a
 * DataTable with a list of inspection records, each holding PDADefectEntity defects. Nested lists
 * are plain properties that a caller builds and attaches; only PDADefectDataDetailList starts as
 * an empty list.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace Brisalin.IBOSS.PRD.WCF.DataModels
{
    /// <summary>
    /// 生产数据
    /// </summary>
    public class ProductionDataEntity
    {
        /// <summary>
        /// When filled by DataConvert.DataRowConvertToObject, a DBNull or missing column leaves
        /// non-nullable properties like this one and GroutingNum at 0, so 0 cannot be told from an
        /// absent value.
        /// </summary>
        public int ProductionDataID { get; set; }

        public string Barcode { get; set; }

        public int ProcedureID { get; set; }

        public int GoodsID { get; set; }

        public string GoodsCode { get; set; }

        public string GoodsName { get; set; }

        public int UserID { get; set; }

        public string UserCode { get; set; }

        public string UserName { get; set; }

        public string Remarks { get; set; }

        /// <summary>
        /// Nullable, so a DBNull time stays null under DataConvert instead of becoming
        /// DateTime.MinValue.
        /// </summary>
        public DateTime? CreateTime { get; set; }

        public DateTime? CheckTime { get; set; }

        public string GroutingUserCode { get; set; }

        public string MouldCode { get; set; }

        public int GroutingNum { get; set; }

        /// <summary>
        /// 产品去向（在产、成品、报废）
        /// </summary>
        public string GoodsEnding { get; set; }

        /// <summary>
        /// Starts null, not empty, so code must assign a list before calling Add.
        /// </summary>
        public List<ProductionDefectEntity> ProductionDefects { get; set; }

        public List<ProductionProcedureListEntity> ProcedureDataList { get; set; }
    }

    /// <summary>
    /// 产品跟踪的工序记录
    /// </summary>
    public class ProductionProcedureListEntity
    {
        public string ProcedureName { get; set; }

        public string ProductionUserCode { get; set; }

        public string Usercode { get; set; }

        /// <summary>
        /// Non-nullable, so a record filled without a time reads as DateTime.MinValue.
        /// </summary>
        public DateTime Createtime { get; set; }
    }

    /// <summary>
    /// 产品缺陷
    /// </summary>
    public class ProductionDefectEntity
    {
        public int ProductionDefectID { get; set; }

        public int ProductionDataID { get; set; }

        public string BarCode { get; set; }

        public int ProductionLineID { get; set; }

        public string ProductionLineCode { get; set; }

        public string ProductionLineName { get; set; }

        public int ProcedureID { get; set; }

        public string ProcedureCode { get; set; }

        public string ProcedureName { get; set; }

        public int UserID { get; set; }

        public string UserCode { get; set; }

        public string UserName { get; set; }

        public int GoodsID { get; set; }

        public string GoodsCode { get; set; }

        public string GoodsName { get; set; }

        public int DefectID { get; set; }

        public string DefectCode { get; set; }

        public string DefectName { get; set; }

        /// <summary>
        /// The nullable IDs in this class let a defect without a position, procedure or user keep
        /// null instead of 0. DefectID is a plain int and reads 0 when absent.
        /// </summary>
        public int? DefectPositionID { get; set; }

        public string DefectPositionCode { get; set; }

        public string DefectPositionName { get; set; }

        public int? DefectProductionDataID { get; set; }

        public int? DefectProcedureID { get; set; }

        public string DefectProcedureCode { get; set; }

        public string DefectProcedureName { get; set; }

        public int? DefectUserID { get; set; }

        public string DefectUserCode { get; set; }

        public string DefectUserName { get; set; }

        public int? DefectJobs { get; set; }

        public int? DefectFine { get; set; }

        /// <summary>
        /// decimal? holds fractional deductions such as 0.5 and stays null when the column is
        /// DBNull.
        /// </summary>
        public decimal? DefectDeductionNum { get; set; }

        public string SpecialDefect { get; set; }

        public int? MissedUserID { get; set; }

        public string MissedUserCode { get; set; }

        public string MissedUserName { get; set; }

        public string ScrapResponFlag { get; set; }

        public string Remarks { get; set; }

        public DateTime CreateTime { get; set; }

        public DateTime? CheckTime { get; set; }

        /// <summary>
        /// Starts null, like the other nested lists.
        /// </summary>
        public List<DefectResponsibleEntity> DefectResponsibles { get; set; }
    }

    /// <summary>
    /// 缺陷责任人
    /// </summary>
    public class DefectResponsibleEntity
    {
        public int ProductionDefectID { get; set; }

        /// <summary>
        /// All IDs and the status here are nullable, so an entry may name a staff member, a user,
        /// both or neither; only ProductionDefectID is a plain int.
        /// </summary>
        public int? StaffID { get; set; }

        public string StaffName { get; set; }

        public int? UserID { get; set; }

        public string UserCode { get; set; }

        public int? StaffStatus { get; set; }

        public int? UJobsID { get; set; }

        public int? SJobsID { get; set; }
    }

    /// <summary>
    /// 工序
    /// </summary>
    public class ProcedureEntity
    {
        public int ProcedureID { get; set; }

        public string ProcedureCode { get; set; }

        public string ProcedureName { get; set; }

        public int ProductionLineID { get; set; }

        public string ProductionlineCode { get; set; }

        public string ProductionlineName { get; set; }
    }

    /// <summary>
    /// PDA废品分析数据
    /// </summary>
    public class PDADefectData
    {
        /// <summary>
        /// 产品信息
        /// </summary>
        public DataTable PDAGoodsDataTotal { get; set; }

        /// <summary>
        /// Initialized to an empty list, so Add works on a new object and the property is null only
        /// if set to null.
        /// </summary>
        public List<PDADefectDataDetail> PDADefectDataDetailList { get; set; } = new List<PDADefectDataDetail>();
    }

    /// <summary>
    /// PDA废品分析的检验记录
    /// </summary>
    public class PDADefectDataDetail
    {
        public int ProductionDataID { get; set; }

        public int ProcedureID { get; set; }

        public string ProcedureName { get; set; }

        public string ProcedureUserCode { get; set; }

        /// <summary>
        /// The time is held as text, so its format is whatever the producer wrote, not a DateTime.
        /// </summary>
        public string ProcedureTime { get; set; }

        public string GoodsLevelTypeName { get; set; }

        /// <summary>
        /// IsReFire and SpecialRepairFlag are strings, not bool, so checks must compare exact text.
        /// </summary>
        public string IsReFire { get; set; }

        public string SpecialRepairFlag { get; set; }

        /// <summary>
        /// Starts null, unlike PDADefectDataDetailList on PDADefectData.
        /// </summary>
        public List<PDADefectEntity> ProductionDefects { get; set; }
    }

    /// <summary>
    /// PDA废品分析的缺陷
    /// </summary>
    public class PDADefectEntity
    {
        public int ProductionDefectID { get; set; }

        public int DefectID { get; set; }

        public string DefectCode { get; set; }

        public string DefectName { get; set; }

        public int? DefectPositionID { get; set; }

        public string DefectPositionCode { get; set; }

        public string DefectPositionName { get; set; }

        public int? DefectProcedureID { get; set; }

        public string DefectProcedureCode { get; set; }

        public string DefectProcedureName { get; set; }

        public int? DefectUserID { get; set; }

        public string DefectUserCode { get; set; }

        public string DefectUserName { get; set; }

        public int? DefectJobs { get; set; }

        /// <summary>
        /// DefectJobsName and DefectFineCode have no counterpart on ProductionDefectEntity, which
        /// otherwise shares these defect fields.
        /// </summary>
        public string DefectJobsName { get; set; }

        public int? DefectFine { get; set; }

        public string DefectFineCode { get; set; }

        public decimal? DefectDeductionNum { get; set; }

        public string SpecialDefect { get; set; }

        public List<DefectResponsibleEntity> DefectResponsibles { get; set; }
    }
}

/*
 * Shift settings sent from a PDA: a header with user and account-date text, and detail rows whose
 * fields all arrive as strings.
 */
namespace Brisalin.IBOSS.PRD.WCF.DataModels.PCModule
{
    /// <summary>
    /// 班次配置
    /// </summary>
    public class ClassesSettingEntity
    {
        public int UserID { get; set; }

        public string UserCode { get; set; }

        /// <summary>
        /// 帐务日期（PDA传入的日期文本）
        /// </summary>
        public string AccountDatePDA { get; set; }

        public string Remarks { get; set; }
    }

    /// <summary>
    /// 班次配置明细（PDA传入的文本）
    /// </summary>
    public class ClassesDetailSettingEntity
    {
        /// <summary>
        /// IDs and status are strings here, so a caller has to convert them, and an empty or
        /// non-numeric value fails only at that conversion.
        /// </summary>
        public string Userid { get; set; }

        public string Usercode { get; set; }

        public string UJobsId { get; set; }

        public string Staffid { get; set; }

        public string StaffCode { get; set; }

        public string Jobs { get; set; }

        public string Staffstatus { get; set; }

        public string Remarks { get; set; }
    }
}

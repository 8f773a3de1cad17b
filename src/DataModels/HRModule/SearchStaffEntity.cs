/*
 * Holds staff search criteria: code and name text plus an optional job-type ID.
 */
namespace Brisalin.IBOSS.PRD.WCF.DataModels.HRModule
{
    /// <summary>
    /// 员工查询条件
    /// </summary>
    public class SearchStaffEntity
    {
        public string StaffCode { get; set; }

        public string StaffName { get; set; }

        /// <summary>
        /// 工种ID（null：全部）
        /// </summary>
        public int? Jobs { get; set; }
    }
}

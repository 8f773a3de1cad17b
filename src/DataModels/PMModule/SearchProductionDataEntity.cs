/*
 * Search criteria that pair a procedure ID with a product barcode.
 */
namespace Brisalin.IBOSS.PRD.WCF.DataModels.PMModule
{
    /// <summary>
    /// 生产数据查询条件
    /// </summary>
    public class SearchProductionDataEntity
    {
        public int ProcedureID { get; set; }

        public string BarCode { get; set; }
    }
}

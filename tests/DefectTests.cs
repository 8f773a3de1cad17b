/*
 * Tests PDAModuleLogic's defect-duty lookups, defect data reading and saving, scrap checks and
 * scrap order queries on data seeded from grouting.sql and defects.sql. Read tests compare chosen
 * columns of the returned DataSets or entities with the seeded values. Save tests read
 * tp_pm_productiondata, tp_pm_defect and tp_pm_defectresponsible back, to show which rows were set
 * to valueflag 0 and which new rows were written. Several asserts compare a column's values with
 * string arrays through Rows.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Brisalin.IBOSS.PRD.Service.DataModels;
using Brisalin.IBOSS.PRD.WCF.DataModels;
using Xunit;
using static PDAModuleLogic.Tests.TestDatabase;
using static Brisalin.IBOSS.PRD.Basics.BaseResources.Constant;
using Logic = Brisalin.IBOSS.PRD.Service.PDAModuleLogic.PDAModuleLogic;

namespace PDAModuleLogic.Tests
{
    /// <summary>
    /// 缺陷责任、废品分析、报损校验
    /// </summary>
    public class DefectTests
    {
        private readonly SUserInfo u10 = TestDatabase.User(10, "U10");

        public DefectTests()
        {
            // Both seed files run before every test, because xUnit makes a new instance for each.
            TestDatabase.Seed("grouting.sql", "defects.sql");
        }

        [Fact]
        public void DutyProceduresOfABarcodeAndDefectWithTheirJobs()
        {
            // For B1001 the full lookup gives production data 1, 2 and 3 with jobs for procedures
            // 1 and 2. The ForTamper variant answers Success with only 1 and 3, and names 修坯 on
            // its second row.
            DataSet all = Logic.GetDutyProcedureByBarCode("B1001", 50, 1);
            Assert.Equal(new[] { "1", "2", "3" }, Rows(all.Tables["TProcedure"], "PRODUCTIONDATAID"));
            Assert.Equal(new[] { "1", "2" }, Rows(all.Tables["TP_PC_DefectProcedureJobs"], "PROCEDUREID"));

            ServiceResultEntity last = Logic.GetDutyProcedureByBarCodeForTamper("B1001", 50, 1);
            Assert.Equal(ServiceResultStatus.Success, last.Status);
            Assert.Equal(new[] { "1", "3" }, Rows(last.Data.Tables["TProcedure"], "PRODUCTIONDATAID"));
            Assert.Equal("修坯", last.Data.Tables["TProcedure"].Rows[1]["DUTYPROCEDURENAME"]);

            // With arguments 1, 50 and 2, the first table holds the single job 修坯工, belonging to
            // user 10.
            DataTable jobs = Logic.GetDutyJobsCodeByUser(1, 50, 2).Tables[0];
            Assert.Equal(new[] { "修坯工" }, Rows(jobs, "JOBSNAME"));
            Assert.Equal(10, jobs.Rows[0]["USERID"]);
        }

        [Fact]
        public void DefectDataOfADefectiveFinishedProduct()
        {
            ServiceResultEntity result = Logic.GetDefectData("B1001", u10);

            Assert.Equal(ServiceResultStatus.Success, result.Status);
            PDADefectData data = (PDADefectData)result.Result;
            // LOGONAME is a name followed by its code in brackets. GROUTINGDATE joins the seeded
            // date with 3, the batch whose line unbind in BarcodeBindingTests clears B1001.
            Assert.Equal("示例[LG1]", data.PDAGoodsDataTotal.Rows[0]["LOGONAME"]);
            Assert.Equal("2026-11-30(3)", data.PDAGoodsDataTotal.Rows[0]["GROUTINGDATE"]);
            // The two production records are sorted before comparing, since the list order is not
            // part of the check.
            Assert.Equal(new[] { 500, 501 }, data.PDADefectDataDetailList.Select(d => d.ProductionDataID).OrderBy(id => id));
            // Record 500 carries exactly one defect, 600, with a 1.5 deduction compared as decimal
            // and staff 101 as its only responsible.
            PDADefectDataDetail checkedRecord = data.PDADefectDataDetailList.Single(d => d.ProductionDataID == 500);
            Assert.Equal("次品", checkedRecord.GoodsLevelTypeName);
            Assert.Equal("U11", checkedRecord.ProcedureUserCode);
            PDADefectEntity defect = Assert.Single(checkedRecord.ProductionDefects);
            Assert.Equal(600, defect.ProductionDefectID);
            Assert.Equal("修坯工", defect.DefectJobsName);
            Assert.Equal("F1", defect.DefectFineCode);
            Assert.Equal(1.5m, defect.DefectDeductionNum);
            Assert.Equal(101, Assert.Single(defect.DefectResponsibles).StaffID);
        }

        [Fact]
        public void DefectDataRefusesOtherBarcodes()
        {
            // B1002 and OUT1006 both give OtherStatus -11, while B1005 fails differently, with
            // Failure and -12.
            Assert.Equal(-11, Logic.GetDefectData("B1002", u10).OtherStatus);
            Assert.Equal(-11, Logic.GetDefectData("OUT1006", u10).OtherStatus);

            ServiceResultEntity noGrouting = Logic.GetDefectData("B1005", u10);
            Assert.Equal(ServiceResultStatus.Failure, noGrouting.Status);
            Assert.Equal(-12, noGrouting.OtherStatus);
        }

        /// <summary>
        /// One defect with one responsible (staff 102, user U11). The save tests look for defect
        /// 51, code D51, deduction 2 and staff 102 in the written rows.
        /// </summary>
        private static ProductionDefectEntity NewDefect()
        {
            return new ProductionDefectEntity
            {
                DefectID = 51, DefectCode = "D51", DefectName = "变形",
                DefectProcedureID = 3, DefectProcedureCode = "P03", DefectProcedureName = "装窑",
                DefectUserID = 10, DefectUserCode = "U10", DefectUserName = "张三", DefectJobs = 3, DefectDeductionNum = 2m,
                DefectResponsibles = new List<DefectResponsibleEntity>
                {
                    new DefectResponsibleEntity { StaffID = 102, UserID = 11, UserCode = "U11", UJobsID = 3, SJobsID = 3, StaffStatus = 3 }
                }
            };
        }

        [Fact]
        public void SavedDefectDataReplacesTheRecordAndItsDefects()
        {
            ProductionDataEntity entity = new ProductionDataEntity { ProductionDataID = 500, ProcedureID = 4, ProductionDefects = new List<ProductionDefectEntity> { NewDefect() } };

            SUserInfo u12 = TestDatabase.User(12, "U12");
            u12.UserName = "王五";
            // The save runs as user 12, named 王五, so the new production row can be told from the
            // old one by its user code and name.
            ServiceResultEntity result = Logic.SaveDefectData(entity, u12);

            Assert.Equal(ServiceResultStatus.Success, result.Status);
            // The old record 500 gets valueflag 0, and a new record 1001 for B1001 is written with
            // valueflag 1. Defect 600 and its responsible also drop to valueflag 0, and a new
            // defect 1001 links to record 1001 and procedure 4.
            Assert.Equal(0, TestDatabase.Scalar("SELECT valueflag FROM tp_pm_productiondata WHERE productiondataid = 500"));
            Assert.Equal("1:U12:王五:B1001", TestDatabase.Scalar("SELECT valueflag || ':' || usercode || ':' || username || ':' || barcode FROM tp_pm_productiondata WHERE productiondataid = 1001"));
            Assert.Equal("0:0", TestDatabase.Scalar("SELECT d.valueflag || ':' || r.valueflag FROM tp_pm_defect d JOIN tp_pm_defectresponsible r USING (productiondefectid) WHERE productiondefectid = 600"));
            Assert.Equal("51:D51:1001:B1001:4:1", TestDatabase.Scalar("SELECT defectid || ':' || defectcode || ':' || productiondataid || ':' || barcode || ':' || procedureid || ':' || valueflag FROM tp_pm_defect WHERE productiondefectid = 1001"));
            Assert.Equal(102, TestDatabase.Scalar("SELECT staffid FROM tp_pm_defectresponsible WHERE productiondefectid = 1001"));

            // Once record 500 has valueflag 0, saving the same entity again gives Failure.
            Assert.Equal(ServiceResultStatus.Failure, Logic.SaveDefectData(entity, u10).Status);
        }

        [Fact]
        public void SavedDefectDataOfARecordWithoutDefectsWritesNewOnes()
        {
            ProductionDataEntity entity = new ProductionDataEntity { ProductionDataID = 501, ProcedureID = 4, ProductionDefects = new List<ProductionDefectEntity> { NewDefect() } };

            // Record 501 has no defects of its own, so nothing is set to valueflag 0, and the new
            // defect takes line PL01, procedure 出窑检验, the caller U10 and goods G001.
            Assert.Equal(ServiceResultStatus.Success, Logic.SaveDefectData(entity, u10).Status);

            Assert.Equal("B1001:PL01:出窑检验:U10:G001:2:0", TestDatabase.Scalar("SELECT barcode || ':' || productionlinecode || ':' || procedurename || ':' || usercode || ':' || goodscode || ':' || defectdeductionnum || ':' || specialdefect FROM tp_pm_defect WHERE productiondataid = 1001 AND valueflag = 1"));
            Assert.Equal(1L, TestDatabase.Scalar("SELECT count(*) FROM tp_pm_defectresponsible WHERE productiondefectid = 1001 AND usercode = 'U11'"));
        }

        /// <summary>
        /// Each row pairs a barcode and a caller ID, whose user code is "U" plus the ID, with the
        /// exact string ScrapProductChack returns. B1001 gives "1" for user 11 but "3:修坯" for user
        /// 12, so the answer depends on the caller as well as the barcode.
        /// </summary>
        [Theory]
        [InlineData("B9999", 10, "2")]
        [InlineData("B1001", 12, "3:修坯")]
        [InlineData("B1003", 10, "4:该产品处于无法报损的特殊工序中")]
        [InlineData("B1006", 10, "4:该产品被挂起")]
        [InlineData("B1007", 10, "0")]
        [InlineData("B1001", 11, "1")]
        public void ScrapCheckAnswers(string barcode, int userID, string expected)
        {
            Assert.Equal(expected, Logic.ScrapProductChack(barcode, TestDatabase.User(userID, "U" + userID)));
        }

        [Fact]
        public void ScrapAuditStatusIsThePendingScrapOrder()
        {
            // The answer is the ID of a scrap order (702 for B1008, also listed below) or 0
            // otherwise, including for the unknown B9999.
            Assert.Equal(0, Logic.GetScrapProductAuditStatus("B1001"));
            Assert.Equal(702, Logic.GetScrapProductAuditStatus("B1008"));
            Assert.Equal(0, Logic.GetScrapProductAuditStatus("B1007"));
            Assert.Equal(0, Logic.GetScrapProductAuditStatus("B9999"));
        }

        [Fact]
        public void ScrapProductInfoListsTheUsersScrapOrders()
        {
            // The array equality also checks the order: 702 before 701.
            Assert.Equal(new[] { "702", "701" }, Rows(Logic.GetScrapProductInfo("U10", u10).Tables[0], "SCRAPPRODUCTID"));
        }
    }
}

/*
 * Exercises PDAModuleLogic's barcode binding, unbinding, scrap flag and detail lookup against data
 * seeded from grouting.sql. Each test checks both the returned status and the rows left in
 * tp_pm_groutingdailydetail and tp_pm_usedbarcode. xUnit builds a new instance for every test, so
 * the constructor seeds before each one. Tests that need another starting state change rows with
 * Execute and then call the logic again.
 */
using System.Data;
using Brisalin.IBOSS.PRD.Service.DataModels;
using Brisalin.IBOSS.PRD.WCF.DataModels;
using Xunit;
using static Brisalin.IBOSS.PRD.Basics.BaseResources.Constant;
using Logic = Brisalin.IBOSS.PRD.Service.PDAModuleLogic.PDAModuleLogic;

namespace PDAModuleLogic.Tests
{
    /// <summary>
    /// 条码绑定
    /// </summary>
    public class BarcodeBindingTests
    {
        /// <summary>
        /// The caller in every call here. The first test shows its ID 10 recorded as createuserid
        /// on the used-barcode row.
        /// </summary>
        private readonly SUserInfo u10 = TestDatabase.User(10, "U10");

        public BarcodeBindingTests()
        {
            TestDatabase.Seed("grouting.sql");
        }

        /// <summary>
        /// The id and column are pasted into the SQL, so only test constants are passed. Cleared
        /// columns are compared with DBNull.Value, not null.
        /// </summary>
        private static object Detail(int id, string column)
        {
            return TestDatabase.Scalar("SELECT " + column + " FROM tp_pm_groutingdailydetail WHERE groutingdailydetailid = " + id);
        }

        /// <summary>
        /// PostgreSQL's count(*) is bigint, hence the cast to long and the 1L and 0L literals in
        /// the asserts.
        /// </summary>
        private static long UsedBarcodes(string where)
        {
            return (long)TestDatabase.Scalar("SELECT count(*) FROM tp_pm_usedbarcode WHERE " + where);
        }

        [Fact]
        public void FreeBarcodeIsBoundToAGroutedDetail()
        {
            ServiceResultEntity result = Logic.BindGroutingBarCode("1002", "B2002", u10);

            Assert.Equal(ServiceResultStatus.Normal, result.Status);
            Assert.Equal("B2002", Detail(1002, "barcode"));
            // Exactly one used-barcode row records the binding, with status 1, clear flag 0 and
            // the caller's ID.
            Assert.Equal(1L, UsedBarcodes("barcode = 'B2002' AND groutingdailydetailid = 1002 AND barcodestatus = 1 AND clearflag = 0 AND createuserid = 10"));
        }

        [Fact]
        public void UsedBarcodeUngroutedDetailAndOldDaysAreRefused()
        {
            // B1001 is already the barcode of detail 1001, so binding it to detail 1002 gives
            // Abnormal.
            Assert.Equal(ServiceResultStatus.Abnormal, Logic.BindGroutingBarCode("1002", "B1001", u10).Status);

            // The ungrouted detail answers DataBaseError rather than a refusal status, and no
            // used-barcode row is written for its barcode.
            ServiceResultEntity notGrouted = Logic.BindGroutingBarCode("1004", "B2004", u10);
            Assert.Equal(ServiceResultStatus.DataBaseError, notGrouted.Status);
            Assert.Equal(0L, UsedBarcodes("barcode = 'B2004'"));

            // With S_PM_023 at '3', the binding that succeeds in the first test gives Fail,
            // OtherStatus -1 and the date-range message, and detail 1002's barcode stays NULL.
            TestDatabase.Execute("UPDATE tp_mst_systemsetting SET settingvalue = '3' WHERE settingcode = 'S_PM_023'");
            ServiceResultEntity old = Logic.BindGroutingBarCode("1002", "B2002", u10);
            Assert.Equal(ServiceResultStatus.Fail, old.Status);
            Assert.Equal(-1, old.OtherStatus);
            Assert.StartsWith("允许绑码的日期范围", old.Message);
            Assert.Equal(System.DBNull.Value, Detail(1002, "barcode"));
        }

        [Fact]
        public void UnbindClearsBothRecordsUnlessInProduction()
        {
            // While detail 1001 has beginningflag 1, unbinding answers Abnormal and the barcode
            // stays. Once the flag is back to 0, the unbind clears the detail's barcode and every
            // used-barcode row for B1001.
            TestDatabase.Execute("UPDATE tp_pm_groutingdailydetail SET beginningflag = 1 WHERE groutingdailydetailid = 1001");
            Assert.Equal(ServiceResultStatus.Abnormal, Logic.UnBindGroutingBarCode("1001", "B1001", u10).Status);
            Assert.Equal("B1001", Detail(1001, "barcode"));

            TestDatabase.Execute("UPDATE tp_pm_groutingdailydetail SET beginningflag = 0 WHERE groutingdailydetailid = 1001");
            Assert.Equal(ServiceResultStatus.Normal, Logic.UnBindGroutingBarCode("1001", "B1001", u10).Status);
            Assert.Equal(System.DBNull.Value, Detail(1001, "barcode"));
            Assert.Equal(0L, UsedBarcodes("barcode = 'B1001'"));
        }

        [Fact]
        public void LineUnbindClearsTheBatchUnlessOneIsInProduction()
        {
            TestDatabase.Execute("UPDATE tp_pm_groutingdailydetail SET beginningflag = 1 WHERE groutingdailydetailid = 1002");
            // A single detail of batch 3 (1002) with beginningflag 1 blocks the unbinding of the
            // whole batch, so 1001 keeps its barcode too.
            Assert.Equal(ServiceResultStatus.Abnormal, Logic.UnBindGroutingLineBarCode("GL01", "2026-11-30", "3", u10).Status);
            Assert.Equal("B1001", Detail(1001, "barcode"));

            // 1002 also gets valueflag 0 and barcode B1002. After the batch unbind it still holds
            // B1002 while 1001 is cleared, and the "true" filter counts all used-barcode rows,
            // none left.
            TestDatabase.Execute("UPDATE tp_pm_groutingdailydetail SET beginningflag = 0, valueflag = 0, barcode = 'B1002' WHERE groutingdailydetailid = 1002");
            Assert.Equal(ServiceResultStatus.Normal, Logic.UnBindGroutingLineBarCode("GL01", "2026-11-30", "3", u10).Status);
            Assert.Equal(System.DBNull.Value, Detail(1001, "barcode"));
            Assert.Equal("B1002", Detail(1002, "barcode"));
            Assert.Equal(0L, UsedBarcodes("true"));

            Assert.Equal(ServiceResultStatus.Abnormal, Logic.UnBindGroutingLineBarCode("GL01", "2026-11-30", "9", u10).Status);
        }

        [Fact]
        public void ScrapFlagIsSetAndClearedOnceEach()
        {
            // Scrap "1" sets scrapflag 1 and scraptype 0 and moves the used barcode to status 2. A
            // second "1" gives Abnormal. "0" then clears the flag, nulls scraptype and brings the
            // status back to 1.
            Assert.Equal(ServiceResultStatus.Normal, Logic.SetGroutingScrap("1001", "1", u10).Status);
            Assert.Equal("1:0", TestDatabase.Scalar("SELECT scrapflag || ':' || scraptype FROM tp_pm_groutingdailydetail WHERE groutingdailydetailid = 1001"));
            Assert.Equal(1L, UsedBarcodes("barcode = 'B1001' AND barcodestatus = 2"));

            Assert.Equal(ServiceResultStatus.Abnormal, Logic.SetGroutingScrap("1001", "1", u10).Status);

            Assert.Equal(ServiceResultStatus.Normal, Logic.SetGroutingScrap("1001", "0", u10).Status);
            Assert.Equal(0, Detail(1001, "scrapflag"));
            Assert.Equal(System.DBNull.Value, Detail(1001, "scraptype"));
            Assert.Equal(1L, UsedBarcodes("barcode = 'B1001' AND barcodestatus = 1"));
        }

        [Fact]
        public void DailyDetailOfABarcodeComesWithItsLine()
        {
            // The two result tables are fetched by name. Their column names are upper-case because
            // the data access layer upper-cases every column name it loads.
            ServiceResultEntity result = Logic.GetGroutingDailyDetail("B1001", u10);

            Assert.Equal(ServiceResultStatus.Normal, result.Status);
            DataRow detail = result.Data.Tables["GroutingDailyDetail"].Rows[0];
            Assert.Equal(1001, detail["GROUTINGDAILYDETAILID"]);
            Assert.Equal("U11", detail["MONITORCODE"]);
            Assert.Equal("G001", detail["GOODSCODE"]);
            DataRow line = result.Data.Tables["GroutingLine"].Rows[0];
            Assert.Equal("U10", line["USERCODE"]);
            Assert.Equal("U11", line["MONITORUSERCODE"]);

            // A barcode with no detail gives NoResult instead of empty tables.
            Assert.Equal(ServiceResultStatus.NoResult, Logic.GetGroutingDailyDetail("B9999", u10).Status);
        }
    }
}

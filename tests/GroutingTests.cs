/*
 * Drives PDAModuleLogic's grouting-by-line and grouting-by-mould calls against grouting.sql. The
 * calls covered save a line's grouting from JSON, list batches and details, pick the next mould,
 * refuse callers or dates, change flags and reasons and list the no-grouting reasons. Saves use
 * Today, the date of the run, while reads of seeded data use 2026-11-30. Assertions check
 * statuses, messages and returned tables, then the rows written to tp_pc_groutingline,
 * tp_pc_classesdetail and tp_pm_groutingdaily.
 */
using System;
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
    /// 按成型线注浆、按模具注浆
    /// </summary>
    public class GroutingTests
    {
        /// <summary>
        /// Computed once when the class loads, from the local clock, in the same yyyy-MM-dd text as
        /// the seeded dates.
        /// </summary>
        private static readonly string Today = DateTime.Now.ToString("yyyy-MM-dd");

        private readonly SUserInfo u10 = TestDatabase.User(10, "U10");

        public GroutingTests()
        {
            TestDatabase.Seed("grouting.sql");
        }

        /// <summary>
        /// Line GL01 with GROUTINGTIMES "2" and two moulds: GL01-01 grouted, GL01-02 not grouted
        /// with reason 201. Reading it back shows 201 as 模具损坏 and the missing reason as "".
        /// </summary>
        private static string LineDetailJson(string date)
        {
            return "{\"GROUTINGLINECODE\":\"GL01\",\"GROUTINGDATE\":\"" + date + "\",\"GROUTINGTIMES\":\"2\",\"GROUTINGLINEDETAIL\":["
                + "{\"GROUTINGMOULDCODE\":\"GL01-01\",\"GROUTINGFLAG\":\"1\"},"
                + "{\"GROUTINGMOULDCODE\":\"GL01-02\",\"GROUTINGFLAG\":\"0\",\"NOGROUTINGRREASON\":\"201\"}]}";
        }

        [Fact]
        public void LineGroutingIsSavedWithNewBatchesAndAShiftThenReadBack()
        {
            ServiceResultEntity saved = Logic.SetGroutingLineDetail(LineDetailJson(Today), u10);

            Assert.Equal("操作成功！", saved.Message);
            Assert.Equal(ServiceResultStatus.Succeed, saved.Status);
            // The text batch number is cast to bigint so that it compares with 7L. After a save
            // with GROUTINGTIMES "2", today has the two batches 6 and 7, and the line's last batch
            // is 7.
            Assert.Equal(7L, TestDatabase.Scalar("SELECT lastgroutingbatchno::bigint FROM tp_pc_groutingline WHERE groutinglineid = 1"));
            // The automatic shift is a setting for U10 whose details cover staff 100 and 101.
            Assert.Equal(2L, TestDatabase.Scalar("SELECT count(*) FROM tp_pc_classesdetail d JOIN tp_pc_classessetting s USING (classessettingid) WHERE s.usercode = 'U10' AND d.staffid IN (100, 101)"));

            ServiceResultEntity batches = Logic.GetGroutingLineBatchNo("GL01", Today, u10);
            Assert.Equal(new[] { "6", "7" }, Rows(batches.Data.Tables["GroutingLineBatchNo"], "GROUTINGBATCHNO"));

            // Batch 7 read back lists both moulds in code order, with their flags, reasons and
            // goods codes.
            ServiceResultEntity grouting = Logic.GetGroutingLineGrouting("GL01", Today, "7", u10);
            Assert.Equal(ServiceResultStatus.Success, grouting.Status);
            DataTable details = grouting.Data.Tables["GroutingLineDetail"];
            Assert.Equal(new[] { "GL01-01", "GL01-02" }, Rows(details, "GROUTINGMOULDCODE"));
            Assert.Equal(new[] { "1", "0" }, Rows(details, "GROUTINGFLAG"));
            Assert.Equal(new[] { "", "模具损坏" }, Rows(details, "NOGROUTINGRREASON"));
            Assert.Equal(new[] { "G001", "G002" }, Rows(details, "GOODSCODE"));
        }

        [Fact]
        public void MouldGroutingListsBatchesOneMouldAndTheNextUnboundMould()
        {
            // Mould GL01-01 on the seeded day has batches 3 and 4. Batch 3 holds detail 1001 with
            // monitor U11, and an empty batch number returns both of the mould's rows.
            Assert.Equal(new[] { "3", "4" }, Rows(Logic.GetGroutingMouldBatchNo("GL01-01", "2026-11-30", u10).Data.Tables["GroutingMouldBatchNo"], "GROUTINGBATCHNO"));

            DataTable mould = Logic.GetGroutingMouldGrouting("GL01-01", "2026-11-30", "3", u10).Data.Tables["GroutingMouldDetail"];
            Assert.Equal(new[] { "1001" }, Rows(mould, "GROUTINGDAILYDETAILID"));
            Assert.Equal("U11", mould.Rows[0]["MONITORCODE"]);
            Assert.Equal(2, Logic.GetGroutingMouldGrouting("GL01-01", "2026-11-30", "", u10).Data.Tables["GroutingMouldDetail"].Rows.Count);

            // After GL01-01 in batch 3, the next mould is detail 1002.
            ServiceResultEntity next = Logic.GetGroutingMouldGroutingNext("GL01-01", "2026-11-30", "3", u10);
            Assert.Equal(ServiceResultStatus.Succeed, next.Status);
            Assert.Equal(new[] { "1002" }, Rows(next.Data.Tables["GroutingMouldDetail"], "GROUTINGDAILYDETAILID"));
            // 更新过的行排在后面：最后一个模具之后仍回到最小的模具
            TestDatabase.Execute("UPDATE tp_pm_groutingdailydetail SET barcode = NULL WHERE groutingdailydetailid = 1001");
            // With 1001's barcode cleared, asking after GL01-02 wraps round to 1001.
            next = Logic.GetGroutingMouldGroutingNext("GL01-02", "2026-11-30", "3", u10);
            Assert.Equal(new[] { "1001" }, Rows(next.Data.Tables["GroutingMouldDetail"], "GROUTINGDAILYDETAILID"));

            // Today has no mould batches in this test, since nothing has been saved, so the answer
            // is Failed_NoResult.
            Assert.Equal(ServiceResultStatus.Failed_NoResult, Logic.GetGroutingMouldBatchNo("GL01-01", Today, u10).Status);
        }

        [Fact]
        public void LineWhoseUsersLackTheCallerIsRefused()
        {
            SUserInfo u11 = TestDatabase.User(11, "U11");

            // U11 is not among GL01's users, and GL09 also answers Other for U10.
            ServiceResultEntity users = Logic.GetGroutingLineUserCode("GL01", u11);
            Assert.Equal(ServiceResultStatus.Other, users.Status);
            Assert.Equal("成型线不包含当前生产工号！", users.Message);
            Assert.Equal(ServiceResultStatus.Other, Logic.GetGroutingLineUserCode("GL09", u10).Status);

            // A refused caller saves nothing: today's daily rows stay at 0.
            ServiceResultEntity saved = Logic.SetGroutingLineDetail(LineDetailJson(Today), u11);
            Assert.Equal(ServiceResultStatus.Failed_NoResult, saved.Status);
            Assert.Equal(0L, TestDatabase.Scalar("SELECT count(*) FROM tp_pm_groutingdaily WHERE groutingdate = CURRENT_DATE"));

            // 自动生成的班次ID已被占用：班次配置失败，注浆不保存
            TestDatabase.Execute("INSERT INTO tp_pc_classessetting (classessettingid, accountdate, userid, usercode, accountid) VALUES (1, '2026-11-30', 11, 'U11', 1)");
            // U10 passes the user check, but the occupied shift ID stops the save with 自动配置班次失败！,
            // and no daily row is left for today.
            saved = Logic.SetGroutingLineDetail(LineDetailJson(Today), u10);
            Assert.Equal("自动配置班次失败！", saved.Message);
            Assert.Equal(ServiceResultStatus.Failed_NoResult, saved.Status);
            Assert.Equal(0L, TestDatabase.Scalar("SELECT count(*) FROM tp_pm_groutingdaily WHERE groutingdate = CURRENT_DATE"));
        }

        [Fact]
        public void DateRangeSettingsRefuseOldDays()
        {
            // With both settings at '3', today is accepted and a date three days back is refused.
            // Registration answers Warning with OtherStatus Error, and editing answers with its
            // own date-range message.
            TestDatabase.Execute("UPDATE tp_mst_systemsetting SET settingvalue = '3' WHERE settingcode IN ('S_PM_021', 'S_PM_022')");
            string old = DateTime.Now.AddDays(-3).ToString("yyyy-MM-dd");

            ServiceResultEntity detail = Logic.GetGroutingLineDetail("GL01", Today, u10);
            Assert.Equal(ServiceResultStatus.Success, detail.Status);
            Assert.Equal("U11", detail.Data.Tables["GroutingLine"].Rows[0]["MONITORUSERCODE"]);
            Assert.Equal(new[] { "GL01-01", "GL01-02" }, Rows(detail.Data.Tables["GroutingLineDetail"], "GROUTINGMOULDCODE"));

            ServiceResultEntity refused = Logic.GetGroutingLineDetail("GL01", old, u10);
            Assert.Equal(ServiceResultStatus.Warning, refused.Status);
            Assert.Equal((int)ServiceResultStatus.Error, refused.OtherStatus);
            Assert.StartsWith("允许注浆登记的日期范围", refused.Message);

            Assert.StartsWith("允许注浆编辑的日期范围", Logic.GetGroutingLineGrouting("GL01", old, "1", u10).Message);
            // Line GL02, even today, answers ErrorResult.
            Assert.Equal(ServiceResultStatus.ErrorResult, Logic.GetGroutingLineDetail("GL02", Today, u10).Status);
        }

        [Fact]
        public void LineUserCodeIsSetOnlyByALineUser()
        {
            // U12 may set the line user and becomes userid 12. U11 gets Other and leaves 12 in
            // place.
            ServiceResultEntity set = Logic.SetGroutingLineUserCode("GL01", TestDatabase.User(12, "U12"));
            Assert.Equal(ServiceResultStatus.Success, set.Status);
            Assert.Equal(12, TestDatabase.Scalar("SELECT userid FROM tp_pc_groutingline WHERE groutinglineid = 1"));

            Assert.Equal(ServiceResultStatus.Other, Logic.SetGroutingLineUserCode("GL01", TestDatabase.User(11, "U11")).Status);
            Assert.Equal(12, TestDatabase.Scalar("SELECT userid FROM tp_pc_groutingline WHERE groutinglineid = 1"));
        }

        [Fact]
        public void LineGroutingFlagsAndReasonsAreChanged()
        {
            // Detail 1003 turns to not grouted with reason 202. Detail 1004 turns to grouted, and
            // with no reason given its reason is NULL, which the coalesce shows as "1:".
            ServiceResultEntity result = Logic.SetGroutingLineGrouting(
                "[{\"GROUTINGDAILYDETAILID\":\"1003\",\"GROUTINGFLAG\":\"0\",\"NOGROUTINGRREASON\":\"202\"},{\"GROUTINGDAILYDETAILID\":\"1004\",\"GROUTINGFLAG\":\"1\"}]", u10);

            Assert.Equal(ServiceResultStatus.Succeed, result.Status);
            Assert.Equal("0:202", TestDatabase.Scalar("SELECT groutingflag || ':' || nogroutingrreason FROM tp_pm_groutingdailydetail WHERE groutingdailydetailid = 1003"));
            Assert.Equal("1:", TestDatabase.Scalar("SELECT groutingflag || ':' || coalesce(nogroutingrreason::text, '') FROM tp_pm_groutingdailydetail WHERE groutingdailydetailid = 1004"));
        }

        [Fact]
        public void NoGroutingReasonsAreTheValidOnesInOrder()
        {
            // Only the valid reasons come back, in the order 停电 then 模具损坏. The latter is the
            // reason 201 used in the line save above.
            DataTable reasons = Logic.GetGroutingNoGroutingReason(u10).Data.Tables["GroutingNoGroutingReason"];

            Assert.Equal(new[] { "停电", "模具损坏" }, Rows(reasons, "DICTIONARYVALUE"));
        }
    }
}

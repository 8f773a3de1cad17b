/*
 * Checks the permission queries behind the PDA menus. These cover nine function-right flags, the
 * scrap right of the system and admin accounts, the list of granted PDA functions, the mould
 * status buttons and the production line menu. Each test reseeds from rights.sql and compares
 * flags or codes per user. In this seed U10 and U12 hold all nine rights and U11 holds none.
 */
using System.Data;
using System.Linq;
using Brisalin.IBOSS.PRD.Service.DataModels;
using Xunit;
using static PDAModuleLogic.Tests.TestDatabase;
using Logic = Brisalin.IBOSS.PRD.Service.PDAModuleLogic.PDAModuleLogic;

namespace PDAModuleLogic.Tests
{
    /// <summary>
    /// 功能权限与菜单
    /// </summary>
    public class RightsTests
    {
        public RightsTests()
        {
            TestDatabase.Seed("rights.sql");
        }

        /// <summary>
        /// Collects the nine flags in one array so a theory row can require all of them to equal
        /// one value. GetScrapFuntion alone also takes the user code as a separate argument.
        /// </summary>
        private static int[] FunctionRights(SUserInfo user)
        {
            return new[]
            {
                Logic.GetScrapFuntion(user.UserCode, user),
                Logic.GetStatisticsFinishedProductFuntion(user),
                Logic.GetInCheckedFuntion(user),
                Logic.GetIntoKilnCheckEditFuntion(user),
                Logic.GetNormalCheckEditFuntion(user),
                Logic.GetFinishedProductEditFuntion(user),
                Logic.GetScrapProductFuntion(user),
                Logic.GetBarCodeRecordFuntion(user),
                Logic.GetClassesSettingFuntion(user)
            };
        }

        [Theory]
        [InlineData(10, "U10", 1)]
        [InlineData(11, "U11", 0)]
        [InlineData(12, "U12", 1)]
        public void FunctionRightsFollowTheUsersRightsAndAll(int userID, string userCode, int expected)
        {
            Assert.All(FunctionRights(TestDatabase.User(userID, userCode)), right => Assert.Equal(expected, right));
        }

        [Fact]
        public void ScrapFunctionOfSystemAndAdminReadsTheSystemFunctions()
        {
            SUserInfo admin = TestDatabase.User(2, "ADMIN");
            // Each special account depends on its own pair of function codes. Marking 01 and 0102
            // invalid takes the scrap right from admin, and marking 0101 and 010101 invalid takes
            // it from system.
            Assert.Equal(1, Logic.GetScrapFuntion("system", TestDatabase.User(1, "SYSTEM")));
            Assert.Equal(1, Logic.GetScrapFuntion("admin", admin));

            TestDatabase.Execute("UPDATE tp_sys_function SET valueflag = 0 WHERE functioncode IN ('01', '0102')");
            Assert.Equal(0, Logic.GetScrapFuntion("admin", admin));

            TestDatabase.Execute("UPDATE tp_sys_function SET valueflag = 0 WHERE functioncode IN ('0101', '010101')");
            Assert.Equal(0, Logic.GetScrapFuntion("system", TestDatabase.User(1, "SYSTEM")));
        }

        [Fact]
        public void UserAllFunctionNamesThePdaFunctionsAndSkipsSystemAndAdmin()
        {
            // Names follow the same order as the codes.
            DataTable functions = Logic.GetUserAllFunction(TestDatabase.User(10, "U10")).Tables[0];

            Assert.Equal(new[] { "0402", "0404", "060202", "060401", "060802", "070205" },
                functions.Rows.Cast<DataRow>().Select(r => r["FUNCTIONCODE"].ToString()));
            Assert.Equal(new[] { "成型设备", "班次配置", "条码变更", "产品报损", "在产盘点", "产成品质量分析表" },
                functions.Rows.Cast<DataRow>().Select(r => r["FUNCTIONNAME"].ToString()));
            // The system and admin accounts get null rather than an empty table.
            Assert.Null(Logic.GetUserAllFunction(TestDatabase.User(1, "system")));
            Assert.Null(Logic.GetUserAllFunction(TestDatabase.User(2, "Admin")));
        }

        [Fact]
        public void GMouldStatusRightListsTheGrantedButtons()
        {
            // U12 gets two buttons with 040202 first, and U11 gets an empty table rather than
            // null.
            Assert.Equal(new[] { "040201" }, Rows(Logic.GetGMouldStatusRight(TestDatabase.User(10, "U10")), "FUNCTIONCODE"));
            Assert.Equal(new[] { "040202", "040201" }, Rows(Logic.GetGMouldStatusRight(TestDatabase.User(12, "U12")), "FUNCTIONCODE"));
            Assert.Empty(Logic.GetGMouldStatusRight(TestDatabase.User(11, "U11")).Rows);
        }

        [Fact]
        public void ProductionLineMenuFollowsTheProcedurePurview()
        {
            DataTable all = Logic.GetProductionLineMenu(TestDatabase.User(10, "U10"));
            // The menu follows procedure purview: U10 sees six procedures with the sixth on line
            // PL02, while U11 sees only procedure 2.
            Assert.Equal(new[] { "1", "2", "3", "4", "5", "7" }, Rows(all, "PROCEDUREID"));
            Assert.Equal("PL02", all.Rows[5]["PRODUCTIONLINECODE"]);

            Assert.Equal(new[] { "2" }, Rows(Logic.GetProductionLineMenu(TestDatabase.User(11, "U11")), "PROCEDUREID"));
        }
    }
}

/*
 * Tests the staff, user and shift (classes) lookups and the saving of a shift setting, seeded from
 * staff.sql and called as U10. Saving writes a header with its staff details, and the next read by
 * user code returns them as Table1 and Table2. The remaining tests pin the filters of the staff
 * and user searches and the job-based duty and missed staff lists.
 */
using System;
using System.Data;
using System.Linq;
using Brisalin.IBOSS.PRD.Service.DataModels;
using Brisalin.IBOSS.PRD.WCF.DataModels;
using Brisalin.IBOSS.PRD.WCF.DataModels.HRModule;
using Brisalin.IBOSS.PRD.WCF.DataModels.PCModule;
using Xunit;
using static PDAModuleLogic.Tests.TestDatabase;
using Logic = Brisalin.IBOSS.PRD.Service.PDAModuleLogic.PDAModuleLogic;

namespace PDAModuleLogic.Tests
{
    /// <summary>
    /// 员工、用户与班次
    /// </summary>
    public class StaffTests
    {
        private readonly SUserInfo u10 = TestDatabase.User(10, "U10");

        public StaffTests()
        {
            TestDatabase.Seed("staff.sql");
        }

        /// <summary>
        /// Builds one detail row for U10 with the given job, staff ID and code. Status "2" is read
        /// back as 转正.
        /// </summary>
        private static ClassesDetailSettingEntity Detail(string jobs, string staffID, string staffCode)
        {
            return new ClassesDetailSettingEntity { Userid = "10", Usercode = "U10", UJobsId = jobs, Staffid = staffID, StaffCode = staffCode, Jobs = jobs, Staffstatus = "2", Remarks = "" };
        }

        [Fact]
        public void SavedClassesSettingIsTodaysSetting()
        {
            // The date is sent as a yyyy-MM-dd string and expected back as DateTime.Today, so the
            // test depends on the machine clock.
            string today = DateTime.Now.ToString("yyyy-MM-dd");
            ClassesSettingEntity setting = new ClassesSettingEntity { UserID = 10, UserCode = "U10", AccountDatePDA = today, Remarks = "早班" };

            // Three details are sent and the save returns 1, but only S100 and S103 are read back;
            // the blank detail does not appear.
            Assert.Equal(1, Logic.SaveClassesSetting(setting, new[] { Detail("1", "100", "S100"), Detail("1", "103", "S103"), Detail("", "", "") }, u10));

            DataSet classes = Logic.GetClassesSetting("U10", u10);
            DataRow user = classes.Tables["Table1"].Rows[0];
            Assert.Equal("早班", user["REMARKS"]);
            Assert.Equal(DateTime.Today, user["ACCOUNTDATE"]);
            DataTable details = classes.Tables["Table2"];
            Assert.Equal(new[] { "S100", "S103" }, Rows(details, "STAFFCODE").OrderBy(c => c));
            Assert.Equal(new[] { "转正", "转正" }, Rows(details, "STAFFSTATUSNAME"));
            // S100 and S103 share job 1, and the highest ujobsnum stored for setting 101 is 2,
            // read back as a decimal.
            Assert.Equal(2m, TestDatabase.Scalar("SELECT max(ujobsnum) FROM tp_pc_classesdetail WHERE classessettingid = 101"));
        }

        [Fact]
        public void ClassesSettingOfAUserWithoutOneListsTheUsersStaff()
        {
            // U11 has no setting: Table1 still has a row with DBNull remarks, and Table2 lists
            // U11's staff, S103.
            DataSet classes = Logic.GetClassesSetting("U11", u10);

            Assert.Equal(DBNull.Value, classes.Tables["Table1"].Rows[0]["REMARKS"]);
            Assert.Equal(new[] { "S103" }, Rows(classes.Tables["Table2"], "STAFFCODE"));
        }

        [Fact]
        public void StaffIsSearchedByCodeNameAndJobs()
        {
            Assert.Equal(new[] { "S100" }, Rows(Logic.SearchStaffInfo(new SearchStaffEntity { StaffCode = "S100" }, u10).Tables[0], "STAFFCODE"));
            Assert.Equal(new[] { "S100", "S101", "S103" }, Rows(Logic.SearchStaffInfo(new SearchStaffEntity { StaffName = "员工" }, u10).Tables[0], "STAFFCODE").OrderBy(c => c));
            // Adding job 1 to the name filter drops S101.
            Assert.Equal(new[] { "S100", "S103" }, Rows(Logic.SearchStaffInfo(new SearchStaffEntity { StaffName = "员工", Jobs = 1 }, u10).Tables[0], "STAFFCODE").OrderBy(c => c));
        }

        [Fact]
        public void UserCodeIsFoundOnlyForValidWorkers()
        {
            // Only U10 is found; U12 and U13 give empty TUser tables rather than null.
            Assert.Equal(new[] { "10" }, Rows(Logic.GetUserCode("U10", u10).Tables["TUser"], "USERID"));
            Assert.Empty(Logic.GetUserCode("U12", u10).Tables["TUser"].Rows);
            Assert.Empty(Logic.GetUserCode("U13", u10).Tables["TUser"].Rows);
        }

        [Fact]
        public void DutyAndMissedStaffByJobsAndUser()
        {
            Assert.Equal(new[] { "J01", "J02" }, Rows(Logic.GetAllJobsByUserID(10, u10).Tables[0], "JOBSCODE"));
            Assert.Equal(new[] { "S100", "S103" }, Rows(Logic.GetDutyStaffByUserID(1, u10).Tables[0], "STAFFCODE"));
            Assert.Equal(new[] { "S101" }, Rows(Logic.GetDutyStaffByUserJobsID(2, u10, 10).Tables[0], "STAFFCODE"));
            Assert.Equal(new[] { "S101" }, Rows(Logic.GetDutyStaffByUserIDAndJobs(5, 2).Tables[0], "STAFFCODE"));
            Assert.Equal(new[] { "S103" }, Rows(Logic.SearchHrStaffInfo(11, u10).Tables[0], "STAFFCODE"));

            DataTable missed = Logic.GetMissedStaffByUserID(10, u10).Tables[0];
            Assert.Equal(new[] { "S100", "S101" }, Rows(missed, "STAFFCODE").OrderBy(c => c));
            // Each missed staff row pairs a user job with a staff job, and here they match: 1:1
            // and 2:2.
            Assert.Equal(new[] { "1:1", "2:2" }, missed.Rows.Cast<DataRow>().Select(r => r["UJOBSID"] + ":" + r["SJOBSID"]).OrderBy(c => c));
        }

        [Fact]
        public void UsersAreSearchedByEveryGivenFilter()
        {
            // Returns the USERCODE column in result order, so each assertion also fixes the order.
            Func<SUserEntity, string[]> search = filter => Rows(Logic.SearchUserData(filter, u10).Tables[0], "USERCODE");

            // "U1" matches all four codes.
            Assert.Equal(new[] { "U10", "U11", "U12", "U13" }, search(new SUserEntity { UserCode = "U1" }));
            Assert.Equal(new[] { "U10" }, search(new SUserEntity { UserName = "张", LimitMAC = "BB", Remarks = "成型" }));
            Assert.Equal(new[] { "U11", "U12" }, search(new SUserEntity { OrganizationID = 2 }));
            Assert.Equal(new[] { "U10", "U11" }, search(new SUserEntity { IsWorker = "1", IsValueFlag = "1" }));
            // The empty UserCode adds no restriction, so only the locked flag selects U12.
            Assert.Equal(new[] { "U12" }, search(new SUserEntity { IsLocked = "1", UserCode = "" }));
        }
    }
}

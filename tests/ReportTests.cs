/*
 * Covers the report and settlement queries. These are the kiln and finished product reports with
 * their total rows, the three same-day PDA reports, collected barcode and kiln car counts, a
 * barcode's track, and monthly grouting settlement with its detail. Data comes from the grouting
 * and reports scripts around the single seeded day held in Day. Most assertions join several
 * columns with "|" through Rows, so a whole row is compared at once. Empty days, unknown users and
 * non-grouting users are checked for their status and message.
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
    /// 生产报表、现场统计、泥坯结算
    /// </summary>
    public class ReportTests
    {
        /// <summary>
        /// Midnight of the seeded day; tests offset it by hours or days instead of repeating the
        /// date.
        /// </summary>
        private static readonly DateTime Day = new DateTime(2026, 12, 1);

        private readonly SUserInfo u10 = TestDatabase.User(10, "U10");

        public ReportTests()
        {
            TestDatabase.Seed("grouting.sql", "reports.sql");
        }

        [Fact]
        public void KilnReportTotalsAndYieldOfTheUsersDay()
        {
            // This call asks for procedure 3 for user code U10 at 15:00 of Day.
            ServiceResultEntity result = Logic.GetFP00002Data(u10, 3, "U10", Day.AddHours(15));

            Assert.Equal(ServiceResultStatus.Success, result.Status);
            // GID marks the roll-up level. In table 0, 0 is a detail row, 1 is the 合计 subtotal and
            // 3 is the 总计 total. Table 1 adds a kiln-level 小计, so its levels run 0, 1, 3, 7. A
            // GOODPERCENT of 50.00% is one good piece out of 2 out of kiln.
            Assert.Equal(new[] { "0|修坯|G001|2", "1|合计||2", "3|总计||2" },
                Rows(result.Data.Tables[0], "GID", "PROCEDURENAME", "GOODSCODE", "PRODUCTION"));
            Assert.Equal(new[] { "0|修坯|K01|坐便器|2|50.00%", "1||小计||2|50.00%", "3|合计|||2|50.00%", "7|总计|||2|50.00%" },
                Rows(result.Data.Tables[1], "GID", "PROCEDURENAME", "KILNCODE", "GOODSTYPENAME2", "OUTKILNCOUNT", "GOODPERCENT"));

        }

        [Fact]
        public void ReportFiguresOfTheSameDay()
        {
            // The window runs from Day to the next midnight, and each named table holds one G001
            // row.
            DataSet semi = Logic.GetPDARPT000001Data(u10, "U10", Day, Day.AddDays(1)).Data;
            Assert.Equal(new[] { "修坯|出窑检验|G001|3" }, Rows(semi.Tables["rework"], "PROCEDURENAME", "OVERPROCEDURENAME", "GOODSCODE", "REWORKCOUNT"));
            Assert.Equal(new[] { "G001|1|1" }, Rows(semi.Tables["ReSemiCheck"], "GOODSCODE", "QCOUNT", "UNQCOUNT"));
            Assert.Equal(new[] { "G001|1" }, Rows(semi.Tables["NoReSemiCheck"], "GOODSCODE", "RENOCOUNTSUM"));
            Assert.Equal(new[] { "修坯|G001|1" }, Rows(semi.Tables["SemiCheckBad"], "PROCEDURENAME", "GOODSCODE", "BADCOUNTSUM"));

            DataTable finished = Logic.GetPDARPT000002Data(u10, 3, "U10", Day, Day.AddDays(1)).Data.Tables[0];
            // For G001 at 修坯, 2 pieces came out of the kiln: 1 counted in PCOUNT, 1 good, none bad
            // or substandard, and 1 refired. Each percentage shown equals its count over the 2,
            // giving 50.00%.
            Assert.Equal(new[] { "G001【修坯】|2|1|50.00%|1|50.00%|0|0|1|50.00%" },
                Rows(finished, "GOODSCODE", "OUTKILNCOUNT", "PCOUNT", "PPERCENT", "GOODCOUNT", "GOODPERCENT", "BADCOUNT", "SUBSTANDARDCOUNT", "REFIRECOUNT", "REFIREPERCENT"));

            DataSet scrap = Logic.GetPDARPT000003Data(u10, "U10", Day, Day.AddDays(1)).Data;
            // The "this" and "next" tables share the scrap procedure and count, but "next" leaves
            // the responsible procedure name empty.
            Assert.Equal(new[] { "出窑检验|修坯|G001|1" }, Rows(scrap.Tables["this"], "SPPNAME", "RPPNAME", "GOODSCODE", "SCOUNT"));
            Assert.Equal(new[] { "出窑检验||G001|1" }, Rows(scrap.Tables["next"], "SPPNAME", "RPPNAME", "GOODSCODE", "SCOUNT"));

            // 无开始时间时同样统计
            foreach (DateTime? start in new DateTime?[] { Day, null })
            {
                // Both runs use procedure 3 with the same end bound, and both must give identical
                // rows.
                RPT040104_SE se = new RPT040104_SE { RptSProcedureID = 3, CreateTimeStart = start, CreateTimeEnd = Day.AddDays(1) };
                Assert.Equal(new[] { "0|K01|坐便器|2|50.00%", "1|合计||2|50.00%", "3|总计||2|50.00%" },
                    Rows(Logic.GetRPT040104SData(u10, se).Data.Tables[0], "GID", "KILNCODE", "SUBGOODSTYPECODE", "OUTKILNCOUNT", "GOODPERCENT"));
            }
        }

        [Fact]
        public void ReportsOfADayWithoutRecordsAreEmpty()
        {
            // Ten days before Day, where the seed holds no records.
            DateTime other = Day.AddDays(-10);
            RPT040104_SE se = new RPT040104_SE { RptSProcedureID = 3, CreateTimeStart = other, CreateTimeEnd = other.AddDays(1) };

            // The empty-day outcome differs by report. GetFP00002Data gives NoDate and
            // GetRPT040104SData gives NoSearchResults, while the PDA reports below return empty
            // tables.
            Assert.Equal(ServiceResultStatus.NoDate, Logic.GetFP00002Data(u10, 3, "U10", other).Status);
            Assert.Equal(ServiceResultStatus.NoSearchResults, Logic.GetRPT040104SData(u10, se).Status);
            // This call passes no date; U12 simply has no collected barcodes, so its table has no
            // rows.
            Assert.Empty(Logic.StatisticsCollectBarcode(7, TestDatabase.User(12, "U12")).Tables[0].Rows);
            Assert.Empty(Logic.GetPDARPT000001Data(u10, "U10", other, other.AddDays(1)).Data.Tables["rework"].Rows);
            Assert.Empty(Logic.GetPDARPT000002Data(u10, 3, "U10", other, other.AddDays(1)).Data.Tables[0].Rows);
            Assert.Empty(Logic.GetPDARPT000003Data(u10, "U10", other, other.AddDays(1)).Data.Tables["this"].Rows);
        }

        [Fact]
        public void CollectedBarcodesAreRolledUpPerUserAndGoods()
        {
            DataTable rollup = Logic.StatisticsCollectBarcode(7, TestDatabase.User(11, "U11")).Tables[0];

            // The rows are sorted ordinally because the roll-up order is not asserted. The summary
            // rows carry "-" as user code: U10's subtotal is 3 (2 + 1), U12's is 1, and the total
            // is 4.
            Assert.Equal(new[] { "-|合计|4", "-|小计|1", "-|小计|3", "U10|G001|2", "U10|G002|1", "U12|G001|1" },
                Rows(rollup, "USERCODE", "GOODSCODE", "COUNT").OrderBy(r => r, StringComparer.Ordinal));
        }

        [Fact]
        public void KilnCarsAreCountedForTheUsersDay()
        {
            // Kiln car counts per car code for user U11, in the returned order.
            Assert.Equal(new[] { "C01|3", "C02|1" }, Rows(Logic.StatisticsKilnCar(7, TestDatabase.User(11, "U11")).Tables[0], "KILNCARCODE", "COUNT"));
        }

        [Fact]
        public void ProductTrackHasTheGroutingTheEndingAndTheRecords()
        {
            ProductionDataEntity track = Logic.StatisticsProductTrack("B1001", u10);

            // The track fills the grouting fields and the goods ending 成品 from the seed.
            Assert.Equal("B1001|G001|U10|GL01-01|10|成品", string.Join("|", track.Barcode, track.GoodsCode, track.GroutingUserCode, track.MouldCode, track.GroutingNum, track.GoodsEnding));
            // Each step keeps the producing user and the recording user apart; at 修坯 they are U12
            // and U11.
            Assert.Equal(new[] { "成型|U10|U10", "修坯|U12|U11" }, track.ProcedureDataList.Select(p => p.ProcedureName + "|" + p.ProductionUserCode + "|" + p.Usercode));
            Assert.Equal(new DateTime(2026, 11, 30, 9, 0, 0), track.ProcedureDataList[1].Createtime);

            // An unknown barcode still returns an entity, with an empty goods code and ending, a
            // grouting number of 0 and a null step list.
            ProductionDataEntity unknown = Logic.StatisticsProductTrack("B9999", u10);
            Assert.Equal("|0|", unknown.GoodsCode + "|" + unknown.GroutingNum + "|" + unknown.GoodsEnding);
            Assert.Null(unknown.ProcedureDataList);
        }

        [Fact]
        public void GroutingSettlementOfTheMonth()
        {
            // The month is given by its first day.
            ServiceResultEntity result = Logic.GetGroutingSettlementInfo(u10, new DateTime(2026, 11, 1));

            Assert.Equal(ServiceResultStatus.Success, result.Status);
            // G001 was grouted 2 times with one each in CC, NS and RC. G002 was grouted 2 times
            // with one SC. The detail test below names the barcodes behind these counts.
            Assert.Equal(new[] { "G001|2|1|1|0|1", "G002|2|0|0|1|0" },
                Rows(result.Data.Tables["DataM"], "GOODSCODE", "GROUTINGCOUNT", "CCCOUNT", "NSCOUNT", "SCCOUNT", "RCCOUNT"));
        }

        [Fact]
        public void SettlementRefusesUnknownAndNonGroutingUsers()
        {
            DateTime month = new DateTime(2026, 11, 1);

            // U99 is unknown and fails with its own message. U11 exists but is not a grouting
            // user, and both the info and detail calls reject it with the same message.
            ServiceResultEntity unknown = Logic.GetGroutingSettlementInfo(TestDatabase.User(99, "U99"), month);
            Assert.Equal(ServiceResultStatus.Failed, unknown.Status);
            Assert.Equal("系统中不存在此成型工号", unknown.Message);
            Assert.Equal("此工号不是成型工号", Logic.GetGroutingSettlementInfo(TestDatabase.User(11, "U11"), month).Message);
            Assert.Equal("此工号不是成型工号", Logic.GetGroutingSettlementDetail(TestDatabase.User(11, "U11"), month, "G001", null).Message);
        }

        [Fact]
        public void SettlementDetailByMonthAndByDay()
        {
            // A null day means the whole month. B1003 shows up in both NS and RC, matching the
            // count of 1 in each above.
            DataSet month = Logic.GetGroutingSettlementDetail(u10, new DateTime(2026, 11, 1), "G001", null).Data;
            Assert.Equal(new[] { "B1001|GL01-01" }, Rows(month.Tables["DataCC"], "BARCODE", "MOULDCODE"));
            Assert.Equal(new[] { "B1003" }, Rows(month.Tables["DataNS"], "BARCODE"));
            Assert.Empty(month.Tables["DataSC"].Rows);
            Assert.Equal(new[] { "B1003" }, Rows(month.Tables["DataRC"], "BARCODE"));
            Assert.Equal(new[] { "B1002" }, Rows(Logic.GetGroutingSettlementDetail(u10, new DateTime(2026, 11, 1), "G002", null).Data.Tables["DataSC"], "BARCODE"));

            // With a day given, only that day's rows return: B1001 on the last day of the month,
            // but nothing on the day before.
            Assert.Equal(new[] { "B1001" }, Rows(Logic.GetGroutingSettlementDetail(u10, new DateTime(2026, 11, 1), "G001", new DateTime(2026, 11, 30)).Data.Tables["DataCC"], "BARCODE"));
            Assert.Empty(Logic.GetGroutingSettlementDetail(u10, new DateTime(2026, 11, 1), "G001", new DateTime(2026, 11, 29)).Data.Tables["DataCC"].Rows);
        }
    }
}

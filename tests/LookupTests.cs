/*
 * Checks the read-only lookups of the PDA logic: inspection sheets, barcode production records,
 * goods, dictionary rows, grouting line moulds and mould checks. Each call runs as user U10
 * against data seeded from the grouting, defect and lookup scripts. Results are compared column by
 * column, mostly through the Rows helper, whose output the assertions compare against string
 * arrays in table order. Several cases pin how optional filters, a system setting and a missing
 * record change the result.
 */
using System;
using System.Data;
using System.Linq;
using Brisalin.IBOSS.PRD.Service.DataModels;
using Brisalin.IBOSS.PRD.WCF.DataModels;
using Brisalin.IBOSS.PRD.WCF.DataModels.PMModule;
using Xunit;
using static PDAModuleLogic.Tests.TestDatabase;
using static Brisalin.IBOSS.PRD.Basics.BaseResources.Constant;
using Logic = Brisalin.IBOSS.PRD.Service.PDAModuleLogic.PDAModuleLogic;

namespace PDAModuleLogic.Tests
{
    /// <summary>
    /// 检验单、产品与生产数据查询、模具与成型线
    /// </summary>
    public class LookupTests
    {
        /// <summary>
        /// The session user handed to every call, with user ID 10 and code U10.
        /// </summary>
        private readonly SUserInfo u10 = TestDatabase.User(10, "U10");

        public LookupTests()
        {
            // xUnit creates one instance per test, so these three scripts are seeded before each
            // test, including the one that changes a system setting.
            TestDatabase.Seed("grouting.sql", "defects.sql", "lookups.sql");
        }

        [Fact]
        public void CheckListsHoldTheUsersValidSheetsInTheDateRange()
        {
            // The range ends at 23:00 on its last day, and with it each of the three check lists
            // returns a single sheet.
            InCheckedEntity entity = new InCheckedEntity { BeginDate = new DateTime(2026, 11, 15), EndDate = new DateTime(2026, 12, 5, 23, 0, 0) };

            Assert.Equal(new[] { "IC001" }, Rows(Logic.GetAllInChecked(entity, u10).Tables[0], "INCHECKEDNO"));
            Assert.Equal(new[] { "GB001" }, Rows(Logic.GetAllGBChecked(entity, u10).Tables[0], "GBCHECKEDNO"));
            DataTable moulds = Logic.GetAllMouldChecked(entity, u10).Tables[0];
            Assert.Equal(new[] { "MC001" }, Rows(moulds, "CHECKEDNO"));
            // The mould check row carries its creator U11, not the requesting user U10.
            Assert.Equal("U11", moulds.Rows[0]["CREATEUSERCODE"]);

            // With the end date moved out, the name filter "五" picks IC005. After clearing it, a
            // Remarks filter still leaves GB001 as the only GB sheet.
            entity.EndDate = new DateTime(2026, 12, 31);
            entity.InCheckedName = "五";
            Assert.Equal(new[] { "IC005" }, Rows(Logic.GetAllInChecked(entity, u10).Tables[0], "INCHECKEDNO"));
            entity.InCheckedName = null;
            entity.Remarks = "备注";
            Assert.Equal(new[] { "GB001" }, Rows(Logic.GetAllGBChecked(entity, u10).Tables[0], "GBCHECKEDNO"));
        }

        [Fact]
        public void InProductionOrFinishedBarcodeWithItsProductionRecords()
        {
            // For a barcode still in production, table 0 gives its current procedure with ENDMODE
            // 1, and table 1 lists its production records.
            DataSet inProduction = Logic.GetInProductionAndProductionData("B1001", u10);
            Assert.Equal("修坯", inProduction.Tables[0].Rows[0]["PROCEDURENAME"]);
            Assert.Equal(1, inProduction.Tables[0].Rows[0]["ENDMODE"]);
            Assert.Equal(new[] { "1", "2", "3", "4", "6", "500" }, Rows(inProduction.Tables[1], "PRODUCTIONDATAID"));

            // A finished barcode reports ENDMODE 2 and an empty record table.
            DataSet finished = Logic.GetInProductionAndProductionData("B1005", u10);
            Assert.Equal(2, finished.Tables[0].Rows[0]["ENDMODE"]);
            Assert.Empty(finished.Tables[1].Rows);

            // Switching setting S_PM_015 to '0' removes record 6 from B1001's list while the other
            // five stay.
            TestDatabase.Execute("UPDATE tp_mst_systemsetting SET settingvalue = '0' WHERE settingcode = 'S_PM_015'");
            Assert.Equal(new[] { "1", "2", "3", "4", "500" }, Rows(Logic.GetInProductionAndProductionData("B1001", u10).Tables[1], "PRODUCTIONDATAID"));
        }

        [Fact]
        public void ProductionLookupsOfABarcode()
        {
            Assert.Equal("1", Logic.GetReFine("B1001").Tables[0].Rows[0]["ISREFIRE"].ToString());
            // Filtering by procedure 2 gives records 3 then 2, and the order is part of the
            // assertion.
            Assert.Equal(new[] { "3", "2" }, Rows(Logic.GetProductionData(new SearchProductionDataEntity { ProcedureID = 2, BarCode = "B1001" }, u10), "PRODUCTIONDATAID"));

            DataRow grouting = Logic.GetGroutingProducttByBarCode("B1001").Tables[0].Rows[0];
            // The fields are joined with colons so one assertion covers them all. The trailing
            // empty part is ISPUBLICBODYTRACH, which converts to an empty string.
            Assert.Equal("U10:10:GL01-01:0:", grouting["GROUTINGUSERCODE"] + ":" + grouting["GROUTINGNUM"] + ":" + grouting["MOULDCODE"] + ":" + grouting["ISPUBLICBODY"] + ":" + grouting["ISPUBLICBODYTRACH"]);
        }

        [Fact]
        public void ProductionDataByIDHasItsFiveTables()
        {
            // Record 500 returns five tables named after their source tables, in this fixed order.
            DataSet data = Logic.GetProductionDataByID(500);

            Assert.Equal(new[] { "TP_PM_ProductionData", "TP_PM_Defect", "TP_PM_DefectResponsible", "TP_PM_DefectImage", "TP_PM_DefectMissedResponsible" },
                data.Tables.Cast<DataTable>().Select(t => t.TableName));
            Assert.Equal("示例", data.Tables[0].Rows[0]["LOGONAME"]);
            Assert.Equal("修坯工", data.Tables[1].Rows[0]["JOBSTEXT"]);
            // The defect row holds -1 as its missed user ID, and its responsible and
            // missed-responsible staff come back in separate tables (S101 and S103).
            Assert.Equal(-1, data.Tables[1].Rows[0]["MISSEDUSERID"]);
            Assert.Equal("S101", data.Tables[2].Rows[0]["STAFFCODE"]);
            Assert.Equal("DefectImage/600.jpg", data.Tables[3].Rows[0]["IMAGEPATH"]);
            Assert.Equal("S103", data.Tables[4].Rows[0]["STAFFCODE"]);
        }

        [Fact]
        public void GoodsOfAFinishedBarcode()
        {
            // B1001 maps to a different finished barcode and water label code.
            ServiceResultEntity result = Logic.GetGoodsByBarCode("B1001", u10);
            Assert.Equal(ServiceResultStatus.Success, result.Status);
            DataRow goods = ((DataTable)result.Result).Rows[0];
            Assert.Equal("MAT1W1T1", goods["FINISHEDBARCODE"]);
            Assert.Equal("SAP1", goods["WATERLABELCODE"]);
            // OUT1006 maps to itself.
            Assert.Equal("OUT1006", ((DataTable)Logic.GetGoodsByBarCode("OUT1006", u10).Result).Rows[0]["FINISHEDBARCODE"]);

            // An unknown barcode gives Error status with OtherStatus -11 instead of an empty
            // table.
            ServiceResultEntity unknown = Logic.GetGoodsByBarCode("B9999", u10);
            Assert.Equal(ServiceResultStatus.Error, unknown.Status);
            Assert.Equal(-11, unknown.OtherStatus);
        }

        [Fact]
        public void DictionaryDataIsValidOnlyOrAll()
        {
            // With first argument 0, TPC004 returns its 2 valid rows; with 1 it returns all 3.
            Assert.Equal(2, Logic.GetDictionaryData(0, "TPC004", u10).Tables[0].Rows.Count);
            Assert.Equal(3, Logic.GetDictionaryData(1, "TPC004", u10).Tables[0].Rows.Count);
        }

        [Fact]
        public void GoodsAreSearchedByEveryGivenFilterWithTheirImages()
        {
            // Type 001001 returns G001 and G003, but only G001 has an image row in the second
            // table.
            DataSet byType = Logic.SerachGoods(u10, new GoodsEntity { GoodsTypeCode = "001001" });
            Assert.Equal(new[] { "G001", "G003" }, Rows(byType.Tables[0], "GOODSCODE"));
            Assert.Equal(new[] { "GoodsImage/G001.jpg" }, Rows(byType.Tables[1], "IMAGEPATH"));

            // Each given filter narrows the search. ValueFlag with CeaseFlag drops G003, and an
            // empty GoodsModel is ignored beside the name and glaze filters. GoodsID 1 with
            // specification "500" finds nothing.
            Assert.Equal(new[] { "G001" }, Rows(Logic.SerachGoods(u10, new GoodsEntity { GoodsTypeCode = "001001", ValueFlag = "1", CeaseFlag = "0" }).Tables[0], "GOODSCODE"));
            Assert.Equal(new[] { "G002" }, Rows(Logic.SerachGoods(u10, new GoodsEntity { GoodsName = "洗面", GoodsModel = "", GlazeTypeID = 2 }).Tables[0], "GOODSCODE"));
            Assert.Empty(Logic.SerachGoods(u10, new GoodsEntity { GoodsID = 1, GoodsSpecification = "500" }).Tables[0].Rows);
        }

        [Fact]
        public void MouldOperationInitOfSettlementIsItsSetting()
        {
            // Type 6 returns its setting value 25, while type 5 returns null rather than an empty
            // table.
            Assert.Equal(new[] { "25" }, Rows(Logic.GetGroutingMouldOperationInit(u10, 6), "SETTINGVALUE"));
            Assert.Null(Logic.GetGroutingMouldOperationInit(u10, 5));
        }

        [Fact]
        public void GroutingLineMouldByCodeOrByID()
        {
            // This call looks the line up by code with a null ID; the results come back in the
            // tables GroutingLineInfo and GMouldInfo.
            DataSet byCode = Logic.GetGroutingLineMould(u10, "GL01", null);
            Assert.Equal("正常", byCode.Tables["GroutingLineInfo"].Rows[0]["GROUTINGLINESTATUSNAME"]);
            // The line timestamp is rendered as text with six fractional digits.
            Assert.Matches(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d\.\d{6}$", byCode.Tables["GroutingLineInfo"].Rows[0]["LINEOPTIMESTAMP"].ToString());
            DataTable moulds = byCode.Tables["GMouldInfo"];
            Assert.Equal(new[] { "GL01-01", "GL01-02", "GL01-03" }, Rows(moulds, "GLINEDETAILCODE"));
            // Positions without a mould barcode or remark show empty strings, and output numbers
            // run 1, 0, 1 across the three positions.
            Assert.Equal(new[] { "MB01", "", "" }, Rows(moulds, "MOULDBARCODE"));
            Assert.Equal(new[] { "换模", "", "" }, Rows(moulds, "RECORDREMARKS"));
            Assert.Equal(new[] { "1", "0", "1" }, Rows(moulds, "MOULDOUTPUTNO"));

            // This call looks the line up by ID 2 with a null code, and an unknown code returns a
            // null DataSet.
            Assert.Equal(new[] { "GL02-01" }, Rows(Logic.GetGroutingLineMould(u10, null, 2).Tables["GMouldInfo"], "GLINEDETAILCODE"));
            Assert.Null(Logic.GetGroutingLineMould(u10, "GL09", null));
        }

        [Fact]
        public void MouldAndUserOfTheMouldCheck()
        {
            DataRow mould = Logic.GetMouldEditInfo(u10, "MB01").Rows[0];
            Assert.Equal("石膏模:石膏厂:在用", mould["MOULDTYPENAME"] + ":" + mould["SUPPLIERNAME"] + ":" + mould["MOULDSTATUSNAME"]);

            // The user IDs are sorted first, so only the set {10, 20} is asserted, not the order.
            Assert.Equal(new[] { "10", "20" }, Rows(Logic.GetUserCodeOnMould(u10, "U10"), "USERID").OrderBy(id => id));
        }
    }
}

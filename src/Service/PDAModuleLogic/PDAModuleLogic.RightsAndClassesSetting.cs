/*
 * Answers PDA requests against an Oracle database. It reads a barcode's latest refire flag, checks
 * whether a user holds an active function right under a given code prefix, and finds an active
 * worker by code. It also saves a classes setting header with its detail rows and builds a kiln
 * output report. Each read method makes its own connection from the shared connection string and
 * closes it in finally. The save runs every insert in one transaction. For the report,
 * GetRPT040104SData lets GetRPT040104SSQL build both the SQL text and its parameter list, then
 * runs it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Oracle.DataAccess.Client;

using DataAccess = Brisalin.IBOSS.PRD.Basics.DataAccess;
using DataManager = Brisalin.IBOSS.PRD.Basics.DataAccess.DataManager;
using ServiceLogicDataModels = Brisalin.IBOSS.PRD.Service.DataModels;
using Brisalin.IBOSS.PRD.Basics.BaseResources;
using Brisalin.IBOSS.PRD.WCF.DataModels;
using Brisalin.IBOSS.PRD.WCF.DataModels.PCModule;

namespace Brisalin.IBOSS.PRD.Service.PDAModuleLogic
{
    public partial class PDAModuleLogic
    {
        /// <summary>
        /// Gets the refire flag of the latest production record of a barcode.
        /// </summary>
        public static DataSet GetReFine(string barcode)
        {
            // The connection is created before try so that catch and finally can test its state;
            // if creation itself throws, nothing has been opened.
            DataAccess.IDBConnection conn = DataAccess.ClsDbFactory.CreateDBConnection(DataAccess.DataBaseType.Oracle, DataManager.ConnectionString);
            try
            {
                // The inner query picks the highest ProductionDataid for the barcode, so the
                // result holds the IsReFire of the newest row only; for an unknown barcode the
                // subquery yields null and the returned table has no rows.
                string sql = "select IsReFire from tp_PM_ProductionData where ProductionDataid=(select max(ProductionDataid) from tp_PM_ProductionData where barcode=:barcode)";
                OracleParameter[] paras = new OracleParameter[]
                {
                    new OracleParameter(":barcode", barcode)
                };
                conn.Open();
                DataSet result = conn.GetSqlResultToDs(sql, paras);
                // Closed here on success; the state checks in catch and finally then find it
                // closed and skip a second close.
                conn.Close();
                return result;
            }
            catch (Exception ex)
            {
                if (conn.ConnState == ConnectionState.Open)
                {
                    conn.Close();
                }
                throw ex;
            }
            finally
            {
                if (conn.ConnState == ConnectionState.Open)
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Checks the right to edit finished products.
        /// </summary>
        public static int GetFinishedProductEditFuntion(ServiceLogicDataModels.SUserInfo userInfo)
        {
            // Each right check uses its own connection, opened inside try and closed in finally
            // whether the query succeeds or throws.
            DataAccess.IDBConnection conn = DataAccess.ClsDbFactory.CreateDBConnection(DataAccess.DataBaseType.Oracle, DataManager.ConnectionString);
            try
            {
                conn.Open();
                // Rights join functions either by equal code or through a right whose code is
                // '[ALL]', which matches every function. Though written as a left join, the WHERE
                // test on F.ValueFlag drops rights that match no function. instr(...) = 1 keeps
                // functions whose code starts with the given prefix, so sub-functions under it
                // count too, while codes starting with 0101 or 0102 never qualify.
                string sql = @"SELECT F.Functionlevel,
                              F.FunctionCode,
                              F.FunctionName,
                              F.FullName,
                              F.FunctionFlag,
                              F.FunctionButtonFlag,
                              F.FormName,
                              F.ButtonName
                            FROM TP_MST_UserRight R LEFT OUTER JOIN
                                TP_SYS_Function F ON (R.FunctionCode = F.FunctionCode  OR R.FunctionCode = '[ALL]')
                            WHERE F.ValueFlag = 1 
                                           AND F.FunctionCode NOT LIKE  '0101%'
                                AND F.FunctionCode NOT LIKE  '0102%' and instr(F.FunctionCode, '060701') = 1 /*F.FunctionCode='060701'*/";
                // Appended after the verbatim block so the user filter is bound as a parameter
                // rather than written into the query text.
                sql += " AND R.UserID =  :UserID";
                OracleParameter[] paras = new OracleParameter[]
                {
                    new OracleParameter(":UserID", userInfo.UserID)
                };
                DataSet ds = conn.GetSqlResultToDs(sql, paras);
                // One matching row is enough: 1 means granted and 0 means not. A user whose only
                // right is '[ALL]' still gets 1 as long as some active function carries the
                // prefix.
                if (ds != null && ds.Tables[0].Rows.Count > 0)
                {
                    return 1;
                }
                return 0;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (conn.ConnState == ConnectionState.Open)
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Checks the right to scrap products.
        /// </summary>
        public static int GetScrapProductFuntion(ServiceLogicDataModels.SUserInfo userInfo)
        {
            DataAccess.IDBConnection conn = DataAccess.ClsDbFactory.CreateDBConnection(DataAccess.DataBaseType.Oracle, DataManager.ConnectionString);
            try
            {
                conn.Open();
                // Same query as the finished-product check; only the prefix passed to instr
                // differs.
                string sql = @"SELECT F.Functionlevel,
                              F.FunctionCode,
                              F.FunctionName,
                              F.FullName,
                              F.FunctionFlag,
                              F.FunctionButtonFlag,
                              F.FormName,
                              F.ButtonName
                            FROM TP_MST_UserRight R LEFT OUTER JOIN
                                TP_SYS_Function F ON (R.FunctionCode = F.FunctionCode  OR R.FunctionCode = '[ALL]')
                            WHERE F.ValueFlag = 1 
                                           AND F.FunctionCode NOT LIKE  '0101%'
                                AND F.FunctionCode NOT LIKE  '0102%' and instr(F.FunctionCode, '06040103') = 1 /*F.FunctionCode='06040103'*/";
                sql += " AND R.UserID =  :UserID";
                OracleParameter[] paras = new OracleParameter[]
                {
                    new OracleParameter(":UserID", userInfo.UserID)
                };
                DataSet ds = conn.GetSqlResultToDs(sql, paras);
                // Returns 1 when any row matches and 0 otherwise, as in the other right checks.
                if (ds != null && ds.Tables[0].Rows.Count > 0)
                {
                    return 1;
                }
                return 0;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (conn.ConnState == ConnectionState.Open)
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Checks the right to record barcodes.
        /// </summary>
        public static int GetBarCodeRecordFuntion(ServiceLogicDataModels.SUserInfo userInfo)
        {
            DataAccess.IDBConnection conn = DataAccess.ClsDbFactory.CreateDBConnection(DataAccess.DataBaseType.Oracle, DataManager.ConnectionString);
            try
            {
                conn.Open();
                // Same query again, with its own function code prefix in instr.
                string sql = @"SELECT F.Functionlevel,
                              F.FunctionCode,
                              F.FunctionName,
                              F.FullName,
                              F.FunctionFlag,
                              F.FunctionButtonFlag,
                              F.FormName,
                              F.ButtonName
                            FROM TP_MST_UserRight R LEFT OUTER JOIN
                                TP_SYS_Function F ON (R.FunctionCode = F.FunctionCode  OR R.FunctionCode = '[ALL]')
                            WHERE F.ValueFlag = 1 
                                           AND F.FunctionCode NOT LIKE  '0101%'
                                AND F.FunctionCode NOT LIKE  '0102%' and instr(F.FunctionCode, '060202') = 1 /*F.FunctionCode='060202'*/";
                sql += " AND R.UserID =  :UserID";
                OracleParameter[] paras = new OracleParameter[]
                {
                    new OracleParameter(":UserID", userInfo.UserID)
                };
                // An empty table gives 0, so a user whose rights cover no active function under
                // the prefix is refused.
                DataSet ds = conn.GetSqlResultToDs(sql, paras);
                if (ds != null && ds.Tables[0].Rows.Count > 0)
                {
                    return 1;
                }
                return 0;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (conn.ConnState == ConnectionState.Open)
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Gets an active worker by user code.
        /// </summary>
        public static DataSet GetUserCode(string usercode, ServiceLogicDataModels.SUserInfo userInfo)
        {
            DataAccess.IDBConnection conn = DataAccess.ClsDbFactory.CreateDBConnection(DataAccess.DataBaseType.Oracle, DataManager.ConnectionString);
            try
            {
                conn.Open();
                DataSet dsResult = new DataSet();
                // Only rows flagged as worker and valid, and only in the caller's account,
                // qualify, so a code from another account returns an empty table rather than an
                // error.
                string sql = "select userid,username,usercode from tp_mst_user where tp_mst_user.isworker=1 and valueflag=1 and accountid=:accountid and usercode=:usercode";
                OracleParameter[] paras = new OracleParameter[]
                {
                    new OracleParameter(":accountid", userInfo.AccountID),
                    new OracleParameter(":usercode", usercode)
                };
                // When no worker matches, the table still exists with no rows and is renamed and
                // returned in the same way.
                DataSet dsUser = conn.GetSqlResultToDs(sql, paras);
                // Renamed so that callers can reach the result by the name TUser.
                dsUser.Tables[0].TableName = "TUser";
                if (!dsResult.Tables.Contains("TUser"))
                {
                    // Copy is needed because a DataTable already owned by dsUser cannot be added
                    // to a second DataSet; Tables.Add would throw.
                    dsResult.Tables.Add(dsUser.Tables[0].Copy());
                }
                return dsResult;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (conn.ConnState == ConnectionState.Open)
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Saves a classes setting with its details.
        /// </summary>
        public static int SaveClassesSetting(ClassesSettingEntity setEntity, ClassesDetailSettingEntity[] setDetailEntity, ServiceLogicDataModels.SUserInfo sUserInfo)
        {
            // Holds the count from the latest ExecuteNonQuery, so the method returns the header
            // insert's count when no detail row is written and the last detail insert's count
            // otherwise.
            int result = 0;
            DataAccess.IDBTransaction tran = DataAccess.ClsDbFactory.CreateDBTransaction(DataAccess.DataBaseType.Oracle, DataManager.ConnectionString);
            try
            {
                // Every insert below runs in this one transaction, so a failure on any detail row
                // also undoes the header.
                tran.Connect();
                string seqSql = "SELECT SEQ_PC_ClassesSetting_ID.NextVAL FROM dual";
                // The ID is drawn before any insert so that the header and every detail row carry
                // the same ClassesSettingID; an Oracle sequence value is not handed back on
                // rollback.
                int settingID = int.Parse(tran.GetSqlResultToStr(seqSql, null));

                string insertSql = " INSERT INTO TP_PC_ClassesSetting  (ClassesSettingID,AccountDate,UserID,UserCode,         Remarks,AccountID,CreateTime,CreateUserID,UpdateUserID)   VALUES (:ClassesSettingID,:AccountDate,:userID,:userCode,          :remarks,:accountID,sysdate,:createUserID,:updateUserID)";
                // AccountDatePDA is parsed with Convert.ToDateTime, which follows the current
                // culture; text it cannot parse throws before the header insert and goes down the
                // rollback path.
                OracleParameter[] paras = new OracleParameter[]
                {
                    new OracleParameter(":ClassesSettingID", OracleDbType.Int32, settingID, ParameterDirection.Input),
                    new OracleParameter(":accountID", OracleDbType.Int32, sUserInfo.AccountID, ParameterDirection.Input),
                    new OracleParameter(":userID", OracleDbType.Int32, setEntity.UserID, ParameterDirection.Input),
                    new OracleParameter(":userCode", OracleDbType.Varchar2, setEntity.UserCode, ParameterDirection.Input),
                    new OracleParameter(":AccountDate", OracleDbType.Date, Convert.ToDateTime(setEntity.AccountDatePDA), ParameterDirection.Input),
                    new OracleParameter(":remarks", OracleDbType.Varchar2, setEntity.Remarks, ParameterDirection.Input),
                    new OracleParameter(":accountID", OracleDbType.Int32, sUserInfo.AccountID, ParameterDirection.Input),
                    new OracleParameter(":createUserID", OracleDbType.Int32, sUserInfo.UserID, ParameterDirection.Input),
                    new OracleParameter(":updateUserID", OracleDbType.Int32, sUserInfo.UserID, ParameterDirection.Input)
                };
                result = tran.ExecuteNonQuery(insertSql, paras);

                // An empty detail array saves only the header; a null array throws here after the
                // header insert, and the whole transaction is rolled back.
                foreach (ClassesDetailSettingEntity detail in setDetailEntity)
                {
                    // A row whose job ID and staff code both render as empty text is skipped and
                    // gets no detail record.
                    if (detail.UJobsId.ToString() == "" && detail.StaffCode.ToString() == "")
                    {
                        continue;
                    }
                    string detailSql = "INSERT INTO TP_PC_ClassesDetail       (ClassesSettingID,AccountDate,userid,usercode,ujobsid,staffid,sjobsid,staffstatus,        remarks,accountid,createtime,createuserid,UpdateUserID,UJobsNum) VALUES (:settingID,:AccountDate,:userid,:usercode,:ujobsid,:staffid,:sjobsid,:staffstatus,        :remarks,:accountid,sysdate,:createuserid,:updateUserID,:uJobsNum)";

                    // uJobsNum counts the entries in the whole array that share this row's
                    // UJobsId, the row itself included. For example, job IDs 5, 5 and 8 give 2, 2
                    // and 1. Because the count runs over the full array, skipped entries with an
                    // empty job ID are counted for rows whose job ID is also empty.
                    int uJobsNum = 0;
                    foreach (ClassesDetailSettingEntity other in setDetailEntity)
                    {
                        if (other.UJobsId.ToString() == detail.UJobsId.ToString())
                        {
                            uJobsNum++;
                        }
                    }

                    // Numeric columns are passed as the text from ToString, with an Int32 type
                    // declared for the provider.
                    OracleParameter[] detailParas = new OracleParameter[]
                    {
                        new OracleParameter(":settingID", OracleDbType.Int32, settingID, ParameterDirection.Input),
                        new OracleParameter(":userid", OracleDbType.Int32, detail.Userid.ToString(), ParameterDirection.Input),
                        new OracleParameter(":usercode", OracleDbType.Varchar2, detail.Usercode.ToString(), ParameterDirection.Input),
                        new OracleParameter(":ujobsid", OracleDbType.Int32, detail.UJobsId.ToString(), ParameterDirection.Input),
                        new OracleParameter(":staffid", OracleDbType.Int32, detail.Staffid.ToString(), ParameterDirection.Input),
                        new OracleParameter(":sjobsid", OracleDbType.Int32, detail.Jobs.ToString(), ParameterDirection.Input),
                        new OracleParameter(":staffstatus", OracleDbType.Int32, detail.Staffstatus.ToString(), ParameterDirection.Input),
                        new OracleParameter(":remarks", OracleDbType.Varchar2, detail.Remarks, ParameterDirection.Input),
                        new OracleParameter(":AccountDate", OracleDbType.Date, Convert.ToDateTime(setEntity.AccountDatePDA), ParameterDirection.Input),
                        new OracleParameter(":accountid", OracleDbType.Int32, sUserInfo.AccountID, ParameterDirection.Input),
                        new OracleParameter(":createuserid", OracleDbType.Int32, sUserInfo.UserID, ParameterDirection.Input),
                        new OracleParameter(":updateUserID", OracleDbType.Int32, sUserInfo.UserID, ParameterDirection.Input),
                        new OracleParameter(":uJobsNum", OracleDbType.Decimal, uJobsNum, ParameterDirection.Input)
                    };
                    // Each detail insert overwrites result, so only the last row's count survives
                    // to the return.
                    result = tran.ExecuteNonQuery(detailSql, detailParas);
                }

                // Commit comes only after every detail insert has run, so the header never becomes
                // visible without its details.
                tran.Commit();
                tran.Disconnect();
                return result;
            }
            catch (Exception ex)
            {
                // Rollback undoes the header and any detail rows already inserted before the
                // exception is rethrown.
                tran.Rollback();
                tran.Disconnect();
                throw ex;
            }
            finally
            {
                // Reached after commit or rollback too; it disconnects only if the connection is
                // still open.
                if (tran.ConnState == ConnectionState.Open)
                {
                    tran.Disconnect();
                }
            }
        }

        /// <summary>
        /// Checks the right to set classes.
        /// </summary>
        public static int GetClassesSettingFuntion(ServiceLogicDataModels.SUserInfo userInfo)
        {
            DataAccess.IDBConnection conn = DataAccess.ClsDbFactory.CreateDBConnection(DataAccess.DataBaseType.Oracle, DataManager.ConnectionString);
            try
            {
                conn.Open();
                // Same right query as the others, here with the prefix 0404.
                string sql = @"SELECT F.Functionlevel,
                              F.FunctionCode,
                              F.FunctionName,
                              F.FullName,
                              F.FunctionFlag,
                              F.FunctionButtonFlag,
                              F.FormName,
                              F.ButtonName
                            FROM TP_MST_UserRight R LEFT OUTER JOIN
                                TP_SYS_Function F ON (R.FunctionCode = F.FunctionCode  OR R.FunctionCode = '[ALL]')
                            WHERE F.ValueFlag = 1 
                                           AND F.FunctionCode NOT LIKE  '0101%'
                                AND F.FunctionCode NOT LIKE  '0102%' and instr(F.FunctionCode, '0404') = 1 /*F.FunctionCode='0404'*/";
                sql += " AND R.UserID =  :UserID";
                OracleParameter[] paras = new OracleParameter[]
                {
                    new OracleParameter(":UserID", userInfo.UserID)
                };
                DataSet ds = conn.GetSqlResultToDs(sql, paras);
                if (ds != null && ds.Tables[0].Rows.Count > 0)
                {
                    return 1;
                }
                return 0;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (conn.ConnState == ConnectionState.Open)
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Gets the kiln output report data.
        /// </summary>
        public static ServiceResultEntity GetRPT040104SData(ServiceLogicDataModels.SUserInfo user, RPT040104_SE se)
        {
            // Declared null outside try so that finally can tell whether the factory got as far as
            // creating a connection.
            DataAccess.IDBConnection conn = null;
            try
            {
                conn = DataAccess.ClsDbFactory.CreateDBConnection(DataAccess.DataBaseType.Oracle, DataManager.ConnectionString);
                List<OracleParameter> parameters = new List<OracleParameter>();
                // The helper adds parameters as it appends optional filters, so the list is turned
                // into an array only after the SQL has been built.
                string sql = GetRPT040104SSQL(user, se, parameters);
                DataTable data = conn.GetSqlResultToDt(sql, parameters.ToArray());

                ServiceResultEntity sre = new ServiceResultEntity();
                // An empty result is reported through Status with Data left unset rather than as
                // an empty table.
                if (data == null || data.Rows.Count == 0)
                {
                    sre.Status = Constant.ServiceResultStatus.NoSearchResults;
                    return sre;
                }
                sre.Data = new DataSet();
                // Copied so the table can be placed in the new DataSet returned to the caller.
                sre.Data.Tables.Add(data.Copy());
                return sre;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (conn != null && conn.ConnState == ConnectionState.Open)
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Builds the report SQL in three pieces: a fixed head, optional creation-time filters on
        /// the innermost query, and a fixed tail. Every bind name placed in the text gets an entry
        /// in parameters. Rows come from grouping sets over kiln code and goods type name.
        /// grouping_id sets bit 1 when the kiln code is rolled up and bit 0 when the type is rolled
        /// up. That gives gid 0 for one kiln and type, gid 1 for one kiln's total across types with
        /// the type column blank, and gid 3 for the grand total.
        /// </summary>
        private static string GetRPT040104SSQL(ServiceLogicDataModels.SUserInfo user, RPT040104_SE se, List<OracleParameter> parameters)
        {
            // AccountID and the procedure ID are always bound; the date parameters below are added
            // only when their filter value is present.
            parameters.Add(new OracleParameter(":AccountID", OracleDbType.Int32, user.AccountID, ParameterDirection.Input));
            parameters.Add(new OracleParameter(":in_rptSprocedureId", OracleDbType.Int32, se.RptSProcedureID, ParameterDirection.Input));

            // The innermost select takes distinct barcode, line, goods, kiln and batch rows at the
            // chosen procedure, so each combination counts once as OutKilnCount 1. GoodCount is 0
            // for level types 5, 6 and 7 and 1 otherwise, including rows with no level record.
            // BadCount is 1 only for type 5. For example, 10 pieces with 7 others, 2 of type 5 and
            // 1 of type 6 give (7 + 2) / 10 * 100 = 90.00%.
            string sqlPart = "\n" +
                "select qdgroup.gid,\n" +
                "       decode(qdgroup.gid, 3, '总计', 1, '合计', qdgroup.kilncode) kilncode,\n" +
                "       decode(qdgroup.gid, 0, qdgroup.goodstypename2, '') subgoodstypecode,\n" +
                "       to_char(qdgroup.OutKilnCount) OutKilnCount,\n" +
                "       to_char(((qdgroup.GoodCount + qdgroup.BadCount) / qdgroup.OutKilnCount) * 100, '990.00') || '%' GoodPercent\n" +
                "  from (select grouping_id(--pcpl.productionlinename,\n" +
                "                           mstkiln.kilncode,\n" +
                "                           mstgoodstype2.goodstypename) gid,\n" +
                "               --qd.kilnid,\n" +
                "               mstkiln.kilncode,\n" +
                "               mstgoodstype2.goodstypename goodstypename2,\n" +
                "               sum(qd.OutKilnCount) OutKilnCount,\n" +
                "               sum(qd.GoodCount) GoodCount,\n" +
                "               sum(qd.BadCount) BadCount\n" +
                "          from (select --pdbc.barcode,\n" +
                "                 pdbc.goodsid,\n" +
                "                 pdbc.kilnid,\n" +
                "                 --pdbc.kilncarid,\n" +
                "                 --pdbc.kilncarbatchno,\n" +
                "                 1 OutKilnCount,\n" +
                "                 case\n" +
                "                   when glt.goodsleveltypeid in (5, 6, 7) then\n" +
                "                    0\n" +
                "                   else\n" +
                "                    1\n" +
                "                 end GoodCount,\n" +
                "                 case\n" +
                "                   when glt.goodsleveltypeid = 5 then\n" +
                "                    1\n" +
                "                   else\n" +
                "                    0\n" +
                "                 end BadCount\n" +
                "                  from (select distinct pd.barcode,\n" +
                "                                        pd.productionlineid,\n" +
                "                                        pd.goodsid,\n" +
                "                                        pd.kilnid,\n" +
                "                                        --pd.kilncarid,\n" +
                "                                        pd.kilncarbatchno\n" +
                "                          from tp_pm_productiondata pd\n" +
                "                         where pd.valueflag = '1'\n" +
                "                           and pd.procedureid = :in_rptSprocedureId \n" +
                "                           and pd.AccountID = :AccountID\n";

            StringBuilder sql = new StringBuilder(sqlPart);
            // The start bound is inclusive and the end bound exclusive: a start of midnight on one
            // day and an end of midnight on the next covers exactly that day.
            if (se.CreateTimeStart.HasValue)
            {
                sql.Append("    AND pd.createtime >= :CreateTimeStart\n");
                parameters.Add(new OracleParameter(":CreateTimeStart", OracleDbType.Date, se.CreateTimeStart.Value, ParameterDirection.Input));
            }
            if (se.CreateTimeEnd.HasValue)
            {
                sql.Append("    AND pd.createtime < :CreateTimeEnd\n");
                parameters.Add(new OracleParameter(":CreateTimeEnd", OracleDbType.Date, se.CreateTimeEnd.Value, ParameterDirection.Input));
            }

            // The glt subquery numbers each barcode and batch pair's records from the highest
            // productiondataid and keeps number 1. This picks the newest record with modeltype -1
            // and a batch number. In Oracle an empty string is null, so rows without a batch
            // number fail the length test. Only the start filter is repeated there, so the level
            // may come from a record created after CreateTimeEnd. substr from position 0 acts as
            // position 1, so each goods type is matched to the type whose code is its first six
            // characters.
            sqlPart =
                "                        ) pdbc\n" +
                "                  left join (select kcbc.barcode, kcbc.kilncarbatchno, kcbc.goodsleveltypeid\n" +
                "                              from (select pd.barcode,\n" +
                "                                           pd.kilncarbatchno,\n" +
                "                                           pd.goodsleveltypeid,\n" +
                "                                           pd.productiondataid,\n" +
                "                                           ROW_NUMBER() OVER(PARTITION BY pd.barcode, pd.kilncarbatchno ORDER BY pd.productiondataid desc) AS dataid\n" +
                "                                      from tp_pm_productiondata pd\n" +
                "                                     where pd.valueflag = '1'\n" +
                "                                       and pd.AccountID = :AccountID\n" +
                "                                       and length(pd.kilncarbatchno) > 0\n" +
                (se.CreateTimeStart.HasValue ? "                                       AND pd.createtime >= :CreateTimeStart\n" : "") +
                "                                       and pd.modeltype = -1) kcbc\n" +
                "                             where kcbc.dataid = 1) glt\n" +
                "                    on pdbc.kilncarbatchno = glt.kilncarbatchno\n" +
                "                   and pdbc.barcode = glt.barcode) qd\n" +
                "         inner join tp_mst_kiln mstkiln\n" +
                "            on mstkiln.kilnid = qd.kilnid\n" +
                "         inner join tp_mst_goods mstgoods\n" +
                "            on mstgoods.goodsid = qd.goodsid\n" +
                "         inner join tp_mst_goodstype mstgoodstype\n" +
                "            on mstgoodstype.goodstypeid = mstgoods.goodstypeid\n" +
                "           and mstgoodstype.accountid = mstgoods.accountid\n" +
                "         inner join tp_mst_goodstype mstgoodstype2\n" +
                "            on mstgoodstype2.goodstypecode =\n" +
                "               substr(mstgoodstype.goodstypecode, 0, 6)\n" +
                "           and mstgoodstype.accountid = mstgoodstype2.accountid\n" +
                "         group by grouping sets((mstkiln.kilncode,\n" +
                "                                 mstgoodstype2.goodstypename),\n" +
                "                                 mstkiln.kilncode,())\n" +
                "         order by --pcpl.productionlinename,\n" +
                "                  mstkiln.kilncode,\n" +
                "                  mstgoodstype2.goodstypename\n" +
                "       ) qdgroup\n";
            // The tail closes the innermost query, so it must be appended after the optional
            // filters for them to land inside it; the inner joins then drop rows whose kiln, goods
            // or type has no match.
            sql.Append(sqlPart);
            return sql.ToString();
        }
    }
}

/*
 * Handheld-side service calls for grouting lines: assign the calling user to a line, list a day's
 * batch numbers, read a line's header and its moulds, read the daily grouting rows of one batch,
 * and list the reasons for not grouting. Every method opens its own Oracle transaction object,
 * connects, runs its SQL, and disconnects in finally whether it succeeded or threw. Control moves
 * through sResult.Status: each block runs only while Status is still Success, so an earlier check
 * that fails skips the rest. Query results go into sResult.Data as one DataTable with a fixed
 * name, and zero rows turns into ErrorResult. GetGroutingLineDetail and GetGroutingLineGrouting
 * first call GetGroutingLineInfo, which connects separately, then apply a day-window setting
 * before their own query.
 */
using System;
using System.Data;
using Brisalin.IBOSS.PRD.Basics.BaseResources;
using static Brisalin.IBOSS.PRD.Basics.BaseResources.Constant;
using Brisalin.IBOSS.PRD.Basics.DataAccess;
using Brisalin.IBOSS.PRD.Service.DataModels;
using System.Drawing.Imaging;

using Brisalin.IBOSS.PRD.WCF.DataModels;
using Oracle.DataAccess.Client;

namespace Brisalin.IBOSS.PRD.Service.PDAModuleLogic
{
    public partial class PDAModuleLogic
    {
        /// <summary>
        /// 设置成型线工号
        /// </summary>
        /// <param name="groutingLineCode">成型线号</param>
        /// <param name="sUser">当前用户</param>
        /// <returns></returns>
        public static ServiceResultEntity SetGroutingLineUserCode(string groutingLineCode, SUserInfo sUser)
        {
            // Status starts as Success so that the first guarded block runs; later steps overwrite
            // it with the outcome.
            ServiceResultEntity sResult = new ServiceResultEntity();
            sResult.Data = new DataSet();
            sResult.Status = ServiceResultStatus.Success;

            //事务对象
            IDBTransaction iTransaction = ClsDbFactory.CreateDBTransaction(DataBaseType.Oracle, DataManager.ConnectionString);

            //sql
            string sqlStr = "";

            //执行流程
            try
            {
                // The connection must be open before any query or update; the finally block below
                // closes it on every path.
                iTransaction.Connect();

                //检查参数
                if (sResult.Status == ServiceResultStatus.Success)
                {
                    // The result of GetGroutingLineUserCode is merged into sResult, and the UPDATE
                    // below runs only if Status is still Success afterwards.
                    AddServiceResultEntity(sResult, GetGroutingLineUserCode(groutingLineCode, sUser));
                }

                //检查数据
                if (sResult.Status == ServiceResultStatus.Success)
                {
                    // The user and account IDs are placed into the SQL text, while the line code
                    // is passed as a bind parameter. Every row with that line code under the
                    // account gets the caller's USERID.
                    sqlStr = string.Format(@"
                        UPDATE 
                            TP_PC_GROUTINGLINE 
                        SET 
                            USERID = {0} 
                        WHERE
	                        GROUTINGLINECODE = :groutingLineCode
                            AND ACCOUNTID = {1}
                    ", sUser.UserID, sUser.AccountID);
                    // The parameter name matches the :groutingLineCode placeholder in the
                    // statement.
                    IDataParameter[] paras = new IDataParameter[]
                    {
                        new OracleParameter(":groutingLineCode", groutingLineCode)
                    };
                    // iValue is the number of rows updated; 0 means no line with that code exists
                    // under this account.
                    int iValue = iTransaction.ExecuteNonQuery(sqlStr, paras);
                    // One or more rows counts as success. Zero rows gives ErrorData, but Commit
                    // below is still called in both branches.
                    if (iValue > 0)
                    {
                        sResult.Status = ServiceResultStatus.Success;
                        sResult.Message = "操作完成！";
                    }
                    else
                    {
                        sResult.Status = ServiceResultStatus.ErrorData;
                        sResult.Message = "操作失败，没有更新任何数据！";
                    }

                    //提交
                    iTransaction.Commit();
                }
            }
            catch (Exception ex)
            {
                // On any exception the update is rolled back before the exception is thrown again
                // to the caller; Disconnect still runs afterwards.
                iTransaction.Rollback();
                throw ex;
            }
            finally
            {
                // Runs after Commit, after Rollback, and also when the check failed and neither
                // was called.
                iTransaction.Disconnect();
            }

            return sResult;
        }
        /// <summary>
        /// 获取成型线注浆批次
        /// </summary>
        /// <param name="groutingLineCode">成型线号</param>
        /// <param name="groutingDay">注浆日期</param>
        /// <param name="sUser">当前用户</param>
        /// <returns></returns>
        public static ServiceResultEntity GetGroutingLineBatchNo(string groutingLineCode, string groutingDay, SUserInfo sUser)
        {
            // Read-only query; the transaction object is used only for its connection and nothing
            // is committed.
            ServiceResultEntity sResult = new ServiceResultEntity();
            sResult.Data = new DataSet();
            sResult.Status = ServiceResultStatus.Success;


            //事务对象
            IDBTransaction iTransaction = ClsDbFactory.CreateDBTransaction(DataBaseType.Oracle, DataManager.ConnectionString);

            //sql
            string sqlStr = "";

            //执行流程
            try
            {
                // Opens the connection for the single query that follows.
                iTransaction.Connect();

                //检查数据
                if (sResult.Status == ServiceResultStatus.Success)
                {
                    // Returns each batch number once, in ascending order, for valid daily rows of
                    // this line on this day. groutingDay is converted by TO_DATE with the
                    // 'YYYY-MM-DD' mask, so it must be in that form.
                    sqlStr = string.Format(@"
                        SELECT DISTINCT
	                        d.GROUTINGBATCHNO --AS 注浆批次 
                        FROM
	                        TP_PM_GROUTINGDAILY d 
                        WHERE
	                        d.VALUEFLAG = '1' 
	                        AND d.ACCOUNTID = {0} 
	                        AND d.GROUTINGLINECODE = :groutingLineCode 
	                        AND d.GROUTINGDATE = TO_DATE(:groutingDay, 'YYYY-MM-DD') 
                        ORDER BY
	                        d.GROUTINGBATCHNO
                        ", sUser.AccountID);
                    IDataParameter[] paras = new IDataParameter[]
                    {
                        new OracleParameter(":groutingLineCode", groutingLineCode),
                        new OracleParameter(":groutingDay", groutingDay)
                    };
                    // The result table is named GroutingLineBatchNo so the client can look it up
                    // by name in the DataSet.
                    DataTable dtable = iTransaction.GetSqlResultToDt(sqlStr, paras);
                    dtable.TableName = "GroutingLineBatchNo";
                    sResult.Data.Tables.Add(dtable);

                    // An empty result is reported as ErrorResult with a message, not as an
                    // exception. The empty table is still added to Data.
                    if (dtable.Rows.Count == 0)
                    {
                        sResult.Status = ServiceResultStatus.ErrorResult;
                        sResult.Message = "没有查询结果！";
                    }
                    else
                    {
                        sResult.Status = ServiceResultStatus.Success;
                        sResult.Message = "操作成功！";
                    }
                }

            }
            catch (Exception ex)
            {
                // The exception is passed on unchanged. There is no rollback here because this
                // method only reads.
                throw ex;
            }
            finally
            {
                iTransaction.Disconnect();
            }

            return sResult;
        }
        /// <summary>
        /// 获取成型线信息
        /// </summary>
        /// <param name="groutingLineCode">成型线号</param>
        /// <param name="groutingDay">注浆日期</param>
        /// <param name="sUser">当前用户</param>
        /// <returns></returns>
        public static ServiceResultEntity GetGroutingLineInfo(string groutingLineCode, string groutingDay, SUserInfo sUser)
        {
            // Called directly by the client, and also used as the existence check in
            // GetGroutingLineDetail and GetGroutingLineGrouting.
            ServiceResultEntity sResult = new ServiceResultEntity();
            sResult.Data = new DataSet();
            sResult.Status = ServiceResultStatus.Success;


            //事务对象
            IDBTransaction iTransaction = ClsDbFactory.CreateDBTransaction(DataBaseType.Oracle, DataManager.ConnectionString);

            //sql
            string sqlStr = "";

            //执行流程
            try
            {
                iTransaction.Connect();

                //检查数据
                if (sResult.Status == ServiceResultStatus.Success)
                {
                    // A line is returned only if it is valid, belongs to the account, has
                    // GMOULDSTATUS 1, has a mould type whose CANMANYTIMES is '1', and has at least
                    // one valid detail row with GMOULDSTATUS 1. The WHERE condition on t also
                    // drops lines whose mould type row is missing, even though that table is LEFT
                    // JOINed. Worker and monitor codes come from two separate joins to
                    // TP_MST_USER.
                    sqlStr = string.Format(@"
                        SELECT
	                        l.GROUTINGLINECODE ,-- AS 成型线号,
	                        l.LASTGROUTINGDATE ,-- AS 已注浆日期,
	                        l.LASTGROUTINGBATCHNO ,-- AS 已注浆批次,
	                        u.USERCODE ,-- AS 成型工号,
	                        m.USERCODE AS MONITORUSERCODE,-- AS 成型班长,
	                        l.MOULDQUANTITY, -- AS 模具数量, 
	                        t.CANMANYTIMES -- AS 允许多次注浆
                        FROM
	                        TP_PC_GROUTINGLINE l
	                        LEFT JOIN TP_MST_USER u ON l.USERID = u.USERID
	                        LEFT JOIN TP_MST_USER m ON l.MONITORID = m.USERID
	                        LEFT JOIN TP_MST_GMOULDTYPE t ON l.GMOULDTYPEID = t.GMOULDTYPEID 
                        WHERE
	                        l.VALUEFLAG = '1' --有效标识
                            AND l.ACCOUNTID = {0}
	                        AND l.GMOULDSTATUS = 1 --成型线正常状态
	                        AND t.CANMANYTIMES = '1' --允许多次注浆
	                        AND EXISTS ( SELECT 1 FROM TP_PC_GROUTINGLINEDETAIL d WHERE l.GROUTINGLINEID = d.GROUTINGLINEID AND d.VALUEFLAG = '1' AND d.GMOULDSTATUS = 1 ) --有正常状态的模具
                            AND l.GROUTINGLINECODE = :groutingLineCode
                        ", sUser.AccountID);
                    IDataParameter[] paras = new IDataParameter[]
                    {
                        new OracleParameter(":groutingLineCode", groutingLineCode)
                    };
                    // With only the line code bound, the query yields at most the lines that share
                    // this code under the account.
                    DataTable dtable = iTransaction.GetSqlResultToDt(sqlStr, paras);
                    dtable.TableName = "GroutingLine";
                    sResult.Data.Tables.Add(dtable);

                    // No rows means the line fails one of the filters above. Callers see this as
                    // ErrorResult and skip their later steps.
                    if (dtable.Rows.Count == 0)
                    {
                        sResult.Status = ServiceResultStatus.ErrorResult;
                        sResult.Message = "没有查询结果！";
                    }
                    else
                    {
                        sResult.Status = ServiceResultStatus.Success;
                        sResult.Message = "操作成功！";
                    }
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                iTransaction.Disconnect();
            }

            return sResult;
        }
        /// <summary>
        /// 获取成型线明细
        /// </summary>
        /// <param name="groutingLineCode">成型线号</param>
        /// <param name="groutingDay">注浆日期</param>
        /// <param name="sUser">当前用户</param>
        /// <returns></returns>
        public static ServiceResultEntity GetGroutingLineDetail(string groutingLineCode, string groutingDay, SUserInfo sUser)
        {
            // Check order: line info, then the day window for setting S_PM_021, then the mould
            // list. The first failing step stops the rest.
            ServiceResultEntity sResult = new ServiceResultEntity();
            sResult.Data = new DataSet();
            sResult.Status = ServiceResultStatus.Success;


            //事务对象
            IDBTransaction iTransaction = ClsDbFactory.CreateDBTransaction(DataBaseType.Oracle, DataManager.ConnectionString);

            //sql
            string sqlStr = "";

            //执行流程
            try
            {
                iTransaction.Connect();

                //检查参数
                if (sResult.Status == ServiceResultStatus.Success)
                {
                    // If the line is not eligible, the status from GetGroutingLineInfo ends the
                    // method before the setting is read.
                    AddServiceResultEntity(sResult, GetGroutingLineInfo(groutingLineCode, groutingDay, sUser));
                }

                //检查参数
                if (sResult.Status == ServiceResultStatus.Success)
                {

                    //注浆日期范围  

                    sqlStr = string.Format(@"
                        SELECT
	                        NVL(SETTINGVALUE,'0') 
                        FROM
	                        TP_MST_SYSTEMSETTING
                        WHERE
	                        SETTINGCODE = 'S_PM_021'
                            AND ACCOUNTID = {0}
                    ", sUser.AccountID);

                    // The setting is the number of days allowed, with NVL turning a NULL value
                    // into 0. A value that is not an integer makes Convert.ToInt32 throw, and the
                    // exception goes to the catch block.
                    int iValue = Convert.ToInt32(iTransaction.GetSqlResultToStr(sqlStr));
                    // 0 turns the day-window check off, so any groutingDay is accepted.
                    if (iValue != 0)
                    {
                        DateTime dateTimeDay = Convert.ToDateTime(groutingDay);
                        DateTime dateTimeNow = DateTime.Now.Date;
                        // The window is iValue days long and ends today. For iValue = 3 it starts
                        // two days ago, so today, yesterday and the day before are allowed; for
                        // iValue = 1 only today is allowed.
                        DateTime dateTimeStartDay = dateTimeNow.AddDays(1 - iValue);

                        // Dates before the start or after today are rejected; both ends are
                        // inclusive. groutingDay is parsed by Convert.ToDateTime, which throws on
                        // text it cannot parse.
                        if (dateTimeDay < dateTimeStartDay || dateTimeDay > dateTimeNow)
                        {
                            // Status becomes Warning, not Success, so the mould query below is
                            // skipped. OtherStatus carries Error for the client, and the message
                            // shows the allowed range.
                            sResult.Status = ServiceResultStatus.Warning;
                            sResult.OtherStatus = (int)ServiceResultStatus.Error;
                            sResult.Message = string.Format("允许注浆登记的日期范围【{0:yyyy-MM-dd}】-【{1:yyyy-MM-dd}】", dateTimeStartDay, dateTimeNow);
                        }
                    }

                }

                //检查数据
                if (sResult.Status == ServiceResultStatus.Success)
                {
                    // Lists the valid moulds with status 1 on the line, ordered by mould code,
                    // with product code and brand name. The brand comes through the goods row's
                    // LOGOID.
                    sqlStr = string.Format(@"
                        SELECT
	                        l.GROUTINGLINECODE,--AS 生产线编号,
	                        d.GROUTINGMOULDCODE,--AS 模具编号,
	                        g.GOODSCODE,--AS 产品编码,
	                        o.LOGONAME--AS 产品商标
                        FROM
	                        TP_PC_GROUTINGLINEDETAIL d
	                        LEFT JOIN TP_PC_GROUTINGLINE l ON l.GROUTINGLINEID = d.GROUTINGLINEID
	                        LEFT JOIN TP_MST_GOODS g ON g.GOODSID = d.GOODSID
	                        LEFT JOIN TP_MST_LOGO o ON o.LOGOID = g.LOGOID
                        WHERE
	                        d.VALUEFLAG = '1' 
	                        AND l.ACCOUNTID = {0} 
	                        AND d.GMOULDSTATUS = 1 
	                        AND l.GROUTINGLINECODE = :groutingLineCode
                        ORDER BY
	                        d.GROUTINGMOULDCODE
                        ", sUser.AccountID);
                    IDataParameter[] paras = new IDataParameter[]
                    {
                        new OracleParameter(":groutingLineCode", groutingLineCode)
                    };
                    // The table is named GroutingLineDetail, the same name GetGroutingLineGrouting
                    // uses for its own result.
                    DataTable dtable = iTransaction.GetSqlResultToDt(sqlStr, paras);
                    dtable.TableName = "GroutingLineDetail";
                    sResult.Data.Tables.Add(dtable);

                    if (dtable.Rows.Count == 0)
                    {
                        sResult.Status = ServiceResultStatus.ErrorResult;
                        sResult.Message = "没有查询结果！";
                    }
                    else
                    {
                        sResult.Status = ServiceResultStatus.Success;
                        sResult.Message = "操作成功！";
                    }
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                iTransaction.Disconnect();
            }

            return sResult;
        }
        /// <summary>
        /// 成型线注浆
        /// </summary>
        /// <param name="groutingLineCode">成型线号</param>
        /// <param name="groutingDay">注浆日期</param>
        /// <param name="groutingBatchNo">注浆批次</param>
        /// <param name="sUser"></param>
        /// <returns></returns>
        public static ServiceResultEntity GetGroutingLineGrouting(string groutingLineCode, string groutingDay,string groutingBatchNo, SUserInfo sUser)
        {
            // Same check order as GetGroutingLineDetail, but the day window is read from setting
            // S_PM_022, and the final query reads recorded daily rows rather than the line's
            // moulds.
            ServiceResultEntity sResult = new ServiceResultEntity();
            sResult.Data = new DataSet();
            sResult.Status = ServiceResultStatus.Success;


            //事务对象
            IDBTransaction iTransaction = ClsDbFactory.CreateDBTransaction(DataBaseType.Oracle, DataManager.ConnectionString);

            //sql
            string sqlStr = "";

            //执行流程
            try
            {
                iTransaction.Connect();

                //检查参数
                if (sResult.Status == ServiceResultStatus.Success)
                {

                    // The line must pass the GetGroutingLineInfo filters before the batch rows are
                    // read.
                    AddServiceResultEntity(sResult, GetGroutingLineInfo(groutingLineCode, groutingDay, sUser));
                }

                //检查参数
                if (sResult.Status == ServiceResultStatus.Success)
                {

                    //注浆日期范围  

                    sqlStr = string.Format(@"
                        SELECT
	                        NVL(SETTINGVALUE,'0') 
                        FROM
	                        TP_MST_SYSTEMSETTING
                        WHERE
	                        SETTINGCODE = 'S_PM_022'
                            AND ACCOUNTID = {0}
                    ", sUser.AccountID);

                    // As in GetGroutingLineDetail, NULL becomes 0, which turns the check off, and
                    // text that is not numeric throws.
                    int iValue = Convert.ToInt32(iTransaction.GetSqlResultToStr(sqlStr));
                    if (iValue != 0)
                    {
                        DateTime dateTimeDay = Convert.ToDateTime(groutingDay);
                        DateTime dateTimeNow = DateTime.Now.Date;
                        // Start of the window: for iValue = 2 it is yesterday, so only yesterday
                        // and today pass the check below.
                        DateTime dateTimeStartDay = dateTimeNow.AddDays(1 - iValue);

                        // A date outside the window sets Warning with OtherStatus Error. This
                        // skips the batch query and returns only the message.
                        if (dateTimeDay < dateTimeStartDay || dateTimeDay > dateTimeNow)
                        {
                            sResult.Status = ServiceResultStatus.Warning;
                            sResult.OtherStatus = (int)ServiceResultStatus.Error;
                            sResult.Message = string.Format("允许注浆编辑的日期范围【{0:yyyy-MM-dd}】-【{1:yyyy-MM-dd}】", dateTimeStartDay, dateTimeNow);
                        }
                    }

                }

                //检查数据
                if (sResult.Status == ServiceResultStatus.Success)
                {
                    // Returns the daily rows for line, date and batch, one per mould, ordered by
                    // mould code. The brand here comes from the daily row's own LOGOID, not from
                    // the goods row. The reason is returned both as its raw ID
                    // (NOGROUTINGRREASONID) and as its dictionary text (NOGROUTINGRREASON), so the
                    // client can show the text and send back the ID.
                    sqlStr = string.Format(@"
                        SELECT
	                        d.GROUTINGDAILYID,-- AS 注浆ID,
                            d.GROUTINGDAILYDETAILID, -- AS 注浆日报明细ID
	                        l.GROUTINGLINECODE,-- AS 生产线编号,
	                        l.LASTGROUTINGDATE,-- AS 最后注浆日期,
	                        l.LASTGROUTINGBATCHNO,-- AS 最后注浆批次,
	                        d.GROUTINGMOULDCODE,-- AS 模具编号,
	                        g.GOODSCODE,-- AS 产品编码,
	                        o.LOGONAME,-- AS 产品商标,
	                        d.GROUTINGFLAG,-- AS 注浆标识,
                            d.NOGROUTINGRREASON AS NOGROUTINGRREASONID, -- 未注浆原因ID
	                        y.DICTIONARYVALUE AS NOGROUTINGRREASON, -- AS 未注浆原因
	                        d.BARCODE,-- AS 绑定条码,
	                        d.SCRAPFLAG -- AS 损坯标识
                        FROM
	                        TP_PM_GROUTINGDAILYDETAIL d	
	                        LEFT JOIN TP_MST_GOODS g ON g.GOODSID = d.GOODSID
	                        LEFT JOIN TP_MST_LOGO o ON o.LOGOID = d.LOGOID
	                        LEFT JOIN TP_PC_GROUTINGLINE l on l.GROUTINGLINEID = d.GROUTINGLINEID 
	                        LEFT JOIN TP_MST_DATADICTIONARY y ON y.DICTIONARYID = d.NOGROUTINGRREASON
                        WHERE
	                        d.VALUEFLAG = '1' 
	                        AND d.ACCOUNTID = {0} 
	                        AND d.GROUTINGLINECODE = :groutingLineCode 
	                        AND d.GROUTINGDATE = TO_DATE(:groutingDay, 'YYYY-MM-DD') 
	                        AND d.GROUTINGBATCHNO = :groutingBatchNo
                        ORDER BY
	                        d.GROUTINGMOULDCODE
                        ", sUser.AccountID);
                    // Three bind parameters, matching the three placeholders; groutingDay must
                    // again match the 'YYYY-MM-DD' mask.
                    IDataParameter[] paras = new IDataParameter[]
                    {
                        new OracleParameter(":groutingLineCode", groutingLineCode),
                        new OracleParameter(":groutingDay", groutingDay),
                        new OracleParameter(":groutingBatchNo", groutingBatchNo)
                    };
                    // No rows means nothing was recorded for that line, date and batch, and this
                    // is reported as ErrorResult below.
                    DataTable dtable = iTransaction.GetSqlResultToDt(sqlStr, paras);
                    dtable.TableName = "GroutingLineDetail";
                    sResult.Data.Tables.Add(dtable);

                    if (dtable.Rows.Count == 0)
                    {
                        sResult.Status = ServiceResultStatus.ErrorResult;
                        sResult.Message = "没有查询结果！";
                    }
                    else
                    {
                        sResult.Status = ServiceResultStatus.Success;
                        sResult.Message = "操作成功！";
                    }
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                iTransaction.Disconnect();
            }

            return sResult;
        }
        /// <summary>
        /// 获取未成型原因
        /// </summary>
        /// <param name="sUser"></param>
        /// <returns></returns>
        public static ServiceResultEntity GetGroutingNoGroutingReason(SUserInfo sUser)
        {
            // Provides the list of reason entries whose IDs appear in the NOGROUTINGRREASONID
            // column of GetGroutingLineGrouting.
            ServiceResultEntity sResult = new ServiceResultEntity();
            sResult.Data = new DataSet();
            sResult.Status = ServiceResultStatus.Success;


            //事务对象
            IDBTransaction iTransaction = ClsDbFactory.CreateDBTransaction(DataBaseType.Oracle, DataManager.ConnectionString);

            //sql
            string sqlStr = "";

            //执行流程
            try
            {
                iTransaction.Connect();

                //检查数据
                if (sResult.Status == ServiceResultStatus.Success)
                {
                    // Reads the valid dictionary entries of type 'TPC004' for the account, ordered
                    // by DISPLAYNO for display. Only the account ID is put into the text, so no
                    // bind parameters are needed.
                    sqlStr = string.Format(@"
                        SELECT
	                        DICTIONARYID,
	                        DISPLAYNO,
                          DICTIONARYVALUE	
                        FROM
	                        TP_MST_DATADICTIONARY 
                        WHERE
	                        VALUEFLAG = '1' 
                            AND ACCOUNTID = {0}
	                        AND DICTIONARYTYPE = 'TPC004' 
                        ORDER BY
	                        DISPLAYNO
                        ",sUser.AccountID);
                    // Uses the overload without parameters because the statement has no
                    // placeholders.
                    DataTable dtable = iTransaction.GetSqlResultToDt(sqlStr);
                    dtable.TableName = "GroutingNoGroutingReason";
                    sResult.Data.Tables.Add(dtable);

                    // An account with no entries of this type gets ErrorResult along with an empty
                    // GroutingNoGroutingReason table.
                    if (dtable.Rows.Count == 0)
                    {
                        sResult.Status = ServiceResultStatus.ErrorResult;
                        sResult.Message = "没有查询结果！";
                    }
                    else
                    {
                        sResult.Status = ServiceResultStatus.Success;
                        sResult.Message = "操作成功！";
                    }
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                iTransaction.Disconnect();
            }

            return sResult;
        }
    }
}

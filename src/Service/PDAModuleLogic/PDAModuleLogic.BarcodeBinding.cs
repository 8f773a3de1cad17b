/*
 * Binds, unbinds and scrap-flags product barcodes on grouting daily detail rows in Oracle, and
 * looks up a detail and its grouting line by barcode. Each write method opens its own transaction
 * and runs a chain of checks and statements. Every step runs only while the result status is still
 * Normal. The method commits if the status ends Normal and rolls back otherwise or on any
 * exception, disconnecting in all cases. Binding and unbinding keep the BARCODE column of
 * TP_PM_GROUTINGDAILYDETAIL and the matching TP_PM_USEDBARCODE row in step. Barcodes, detail IDs,
 * dates and flags from the caller are bound as parameters built by CreateParameter, while account
 * and user IDs are formatted into the SQL text.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Brisalin.IBOSS.PRD.Basics.BaseResources;
using static Brisalin.IBOSS.PRD.Basics.BaseResources.Constant;
using Brisalin.IBOSS.PRD.Basics.DataAccess;
using Brisalin.IBOSS.PRD.Basics.Library;
using Brisalin.IBOSS.PRD.Service.DataModels;
using Brisalin.IBOSS.PRD.WCF.DataModels;
using Oracle.DataAccess.Client;
namespace Brisalin.IBOSS.PRD.Service.PDAModuleLogic
{
    public partial class PDAModuleLogic
    {
        /// <summary>
        /// 创建参数（null 按 DBNull 处理）
        /// </summary>
        private static OracleParameter CreateParameter(string name, object value)
        {
            // Maps a C# null to DBNull.Value so that a missing argument is sent as SQL NULL; any
            // other value is passed through unchanged.
            return new OracleParameter(name, value ?? DBNull.Value);
        }

        /// <summary>
        /// 绑定注浆条码
        /// </summary>
        /// <param name="groutingDailyDetailId">注浆日报明细ID</param>
        /// <param name="barCode">条码</param>
        /// <param name="sUser">登录帐户实例</param>
        /// <returns>服务结果实例</returns>
        public static ServiceResultEntity BindGroutingBarCode(string groutingDailyDetailId, string barCode, SUserInfo sUser)
        {
            // The result starts as Normal with an empty DataSet. Each later block checks this
            // status first, so the first failure skips every remaining step and leads to the
            // rollback below.
            ServiceResultEntity oResult = new ServiceResultEntity();
            oResult.Data = new DataSet();
            oResult.Status = ServiceResultStatus.Normal;
            // 创建数据库事务实例
            IDBTransaction iDBTransaction = ClsDbFactory.CreateDBTransaction(DataBaseType.Oracle, DataManager.ConnectionString);
            string sSQLCommand = "";
            int iCount = -1;
            try
            {
                // All queries below share this one transaction, so the validation reads, the
                // barcode update and the usage-record insert commit or roll back together.
                iDBTransaction.Connect();

                #region 数据校验
                if (oResult.Status == ServiceResultStatus.Normal)
                {
                    // The detail is looked up by ID alone, without the account filter that the
                    // later statements apply.
                    sSQLCommand = @"
                        SELECT
	                        to_char( GROUTINGDATE, 'yyyy-mm-dd' ) 
                        FROM
	                        TP_PM_GROUTINGDAILYDETAIL 
                        WHERE
	                        GROUTINGDAILYDETAILID = :groutingDailyDetailId
                    ";
                    // The grouting date is read as 'yyyy-mm-dd' text and is only parsed into a
                    // DateTime when a date limit is configured.
                    string groutingDate = iDBTransaction.GetSqlResultToStr(sSQLCommand, new IDataParameter[]
                    {
                        CreateParameter("groutingDailyDetailId", groutingDailyDetailId)
                    });

                    // 取绑码时间限定
                    sSQLCommand = string.Format(@"
                        SELECT
	                        NVL(SETTINGVALUE,'0') 
                        FROM
	                        TP_MST_SYSTEMSETTING
                        WHERE
	                        SETTINGCODE = 'S_PM_023'
                            AND ACCOUNTID = {0}
                    ", sUser.AccountID);
                    // Setting S_PM_023 for this account gives the number of days, counting today,
                    // on which a grouting date may still be bound; NVL turns a null value into 0,
                    // which disables the check. A non-numeric value makes Convert.ToInt32 throw,
                    // which the catch turns into a rollback and rethrow.
                    int iDateConstraint = Convert.ToInt32(iDBTransaction.GetSqlResultToStr(sSQLCommand, null));
                    if (iDateConstraint != 0)
                    {
                        DateTime dGroutingDate = Convert.ToDateTime(groutingDate);
                        DateTime dToday = DateTime.Now.Date;
                        // Example: with a limit of 3, dMinDay is today minus 2 days, so the
                        // allowed window is that day through today, three days in all; a grouting
                        // date later than today is rejected as well.
                        DateTime dMinDay = dToday.AddDays(1 - iDateConstraint);
                        if (dGroutingDate < dMinDay || dGroutingDate > dToday)
                        {
                            oResult.Status = ServiceResultStatus.Fail;
                            // In this method only this branch sets OtherStatus, to -1, together
                            // with Fail and a message that shows the allowed window.
                            oResult.OtherStatus = -1;
                            oResult.Message = string.Format("允许绑码的日期范围【{0:yyyy-MM-dd}】-【{1:yyyy-MM-dd}】", dMinDay, dToday);
                        }
                    }
                }
                if (oResult.Status == ServiceResultStatus.Normal)
                {
                    sSQLCommand = string.Format(@"
                            SELECT
	                            count( BARCODE ) 
                            FROM
	                            TP_PM_USEDBARCODE 
                            WHERE
	                            ACCOUNTID = {0} 
	                            AND BARCODE = :barCode
                            ", sUser.AccountID);
                    // Counts existing usage records for the barcode in this account. Any non-zero
                    // count means the barcode was already used, so the method stops with Abnormal
                    // before any data is written.
                    iCount = Convert.ToInt32(iDBTransaction.GetSqlResultToStr(sSQLCommand, new IDataParameter[]
                    {
                        CreateParameter("barCode", barCode)
                    }));
                    if (iCount == 0)
                    {
                        oResult.Status = ServiceResultStatus.Normal;
                        oResult.Message = "操作成功！";
                    }
                    else
                    {
                        oResult.Status = ServiceResultStatus.Abnormal;
                        oResult.Message = "条码已被使用！";
                    }
                }
                #endregion
                if (oResult.Status == ServiceResultStatus.Normal)
                {
                    // The WHERE clause makes this a guarded bind. It matches only an unscrapped,
                    // grouted detail that has no barcode yet, so rebinding, binding a scrapped
                    // piece or binding an ungrouted mould all update zero rows.
                    sSQLCommand = string.Format(@"
                            UPDATE 
                                TP_PM_GROUTINGDAILYDETAIL
                            SET 
                                BARCODE = :barCode
                            WHERE 
                                ACCOUNTID = {0}
                                AND GROUTINGDAILYDETAILID = :groutingDailyDetailId
                                AND SCRAPFLAG = '0' -- 损坯不允许绑码
                                AND GROUTINGFLAG = '1' --只有注浆的才可以绑码
                                AND BARCODE IS NULL
                        ", sUser.AccountID);
                    iCount = iDBTransaction.ExecuteNonQuery(sSQLCommand, new IDataParameter[]
                    {
                        CreateParameter("barCode", barCode),
                        CreateParameter("groutingDailyDetailId", groutingDailyDetailId)
                    });
                    // Exactly one updated row is required. Zero rows (a missing, scrapped,
                    // ungrouted or already bound detail, or another account's detail) becomes
                    // DataBaseError and leads to rollback.
                    if (iCount == 1)
                    {
                        oResult.Status = ServiceResultStatus.Normal;
                        oResult.Message = "操作成功！";
                    }
                    else
                    {
                        oResult.Status = ServiceResultStatus.DataBaseError;
                        oResult.Message = "条码绑定失败！条码重复/未注浆/损坯 不可以绑码！";
                    }
                }
                if (oResult.Status == ServiceResultStatus.Normal)
                {
                    // Records the barcode as used and links it to this detail. CREATETIME is a
                    // DATE literal holding today's date, so the time of day is not stored.
                    // BARCODESTATUS 1 is the value that SetGroutingScrap later switches between 1
                    // and 2.
                    sSQLCommand = string.Format(@"
                        INSERT INTO TP_PM_USEDBARCODE
                            (BARCODE,
                            ACCOUNTID,
                            CREATETIME,
                            CREATEUSERID,
                            GROUTINGDAILYDETAILID,
                            BARCODESTATUS,
                            CLEARFLAG)
                        VALUES
                            (
                            :barCode, --条码
                            {0}, --账套
                            DATE'{1}', --创建时间
                            {2}, --创建人
                            :groutingDailyDetailId, --注浆ID
                            1, --注浆
                            0  --正常
                            )
                        ", sUser.AccountID, DateTime.Now.ToString("yyyy-MM-dd"), sUser.UserID);
                    // Parameters are listed in the same order as their placeholders appear in the
                    // SQL.
                    iCount = iDBTransaction.ExecuteNonQuery(sSQLCommand, new IDataParameter[]
                    {
                        CreateParameter("barCode", barCode),
                        CreateParameter("groutingDailyDetailId", groutingDailyDetailId)
                    });

                    if (iCount == 1)
                    {
                        oResult.Status = ServiceResultStatus.Normal;
                        oResult.Message = "操作成功！";
                    }
                    else
                    {
                        oResult.Status = ServiceResultStatus.DataBaseError;
                        oResult.Message = "条码使用记录写入失败！";
                    }
                }

                // Commits only if every step stayed Normal. A failed insert therefore also rolls
                // back the barcode update made earlier in the same transaction.
                if (oResult.Status == ServiceResultStatus.Normal)
                    iDBTransaction.Commit();
                else
                    iDBTransaction.Rollback();
            }
            catch (Exception ex)
            {
                // Any exception, including a failure to parse the date or the setting, rolls back
                // and is rethrown, so no result object reaches the caller in that case.
                iDBTransaction.Rollback();
                throw ex;
            }
            finally
            {
                // Runs on every path: after commit, after rollback, or after an exception.
                iDBTransaction.Disconnect();
            }

            return oResult;
        }

        /// <summary>
        /// Reverses a bind: rejects an in-production detail, clears the detail's BARCODE, then
        /// deletes the matching usage record, all in one transaction.
        /// </summary>
        public static ServiceResultEntity UnBindGroutingBarCode(string groutingDailyDetailId, string barCode, SUserInfo sUser)
        {
            ServiceResultEntity oResult = new ServiceResultEntity();
            oResult.Data = new DataSet();
            oResult.Status = ServiceResultStatus.Normal;
            // 创建数据库事务实例
            IDBTransaction iDBTransaction = ClsDbFactory.CreateDBTransaction(DataBaseType.Oracle, DataManager.ConnectionString);
            string sSQLCommand = "";
            int iCount = -1;
            try
            {
                iDBTransaction.Connect();

                #region 数据校验
                if (oResult.Status == ServiceResultStatus.Normal)
                {
                    sSQLCommand = string.Format(@"
                            SELECT 
                                COUNT(GROUTINGDAILYDETAILID) 
                            FROM
                                TP_PM_GROUTINGDAILYDETAIL
                            WHERE 
                                ACCOUNTID = {0}
                                AND BEGINNINGFLAG = '1'
                                AND GROUTINGDAILYDETAILID = :groutingDailyDetailId
                        ", sUser.AccountID);
                    // Counts the detail only if BEGINNINGFLAG is '1' (in production). A
                    // nonexistent detail also counts 0 and passes this check, but it then fails at
                    // the update below because no row matches.
                    iCount = Convert.ToInt32(iDBTransaction.GetSqlResultToStr(sSQLCommand, new IDataParameter[]
                    {
                        CreateParameter("groutingDailyDetailId", groutingDailyDetailId)
                    }));
                    if (iCount == 0)
                    {
                        oResult.Status = ServiceResultStatus.Normal;
                        oResult.Message = "操作成功！";
                    }
                    else
                    {
                        oResult.Status = ServiceResultStatus.Abnormal;
                        oResult.Message = "在产状态的条码不允许解绑！";
                    }
                }
                #endregion
                if (oResult.Status == ServiceResultStatus.Normal)
                {
                    // Clears the barcode whether or not one was set. The barCode argument is not
                    // compared with the stored value here; it is used only by the delete below.
                    sSQLCommand = string.Format(@"
                            UPDATE 
                                TP_PM_GROUTINGDAILYDETAIL
                            SET 
                                BARCODE = null
                            WHERE 
                                ACCOUNTID = {0}
                                AND GROUTINGDAILYDETAILID = :groutingDailyDetailId
                        ", sUser.AccountID);
                    iCount = iDBTransaction.ExecuteNonQuery(sSQLCommand, new IDataParameter[]
                    {
                        CreateParameter("groutingDailyDetailId", groutingDailyDetailId)
                    });
                    // Exactly one row must be updated, so an unknown detail ID or another
                    // account's detail ends in DataBaseError and rollback.
                    if (iCount == 1)
                    {
                        oResult.Status = ServiceResultStatus.Normal;
                        oResult.Message = "操作成功！";
                    }
                    else
                    {
                        oResult.Status = ServiceResultStatus.DataBaseError;
                        oResult.Message = "条码更新失败！";
                    }
                }
                if (oResult.Status == ServiceResultStatus.Normal)
                {
                    // Deletes only the usage record that pairs this barcode with this detail.
                    sSQLCommand = string.Format(@"
                            DELETE 
	                            TP_PM_USEDBARCODE 
                            WHERE 
	                            ACCOUNTID = {0}
	                            AND BARCODE = :barCode
                                AND GROUTINGDAILYDETAILID = :groutingDailyDetailId
                        ", sUser.AccountID);
                    iCount = iDBTransaction.ExecuteNonQuery(sSQLCommand, new IDataParameter[]
                    {
                        CreateParameter("barCode", barCode),
                        CreateParameter("groutingDailyDetailId", groutingDailyDetailId)
                    });
                    // The check accepts a count of zero, so a detail with no matching usage record
                    // is still unbound and committed.
                    if (iCount >= 0)
                    {
                        oResult.Status = ServiceResultStatus.Normal;
                        oResult.Message = "操作成功！";
                    }
                    else
                    {
                        oResult.Status = ServiceResultStatus.DataBaseError;
                        oResult.Message = "条码使用记录删除失败！";
                    }
                }

                if (oResult.Status == ServiceResultStatus.Normal)
                    iDBTransaction.Commit();
                else
                    iDBTransaction.Rollback();
            }
            catch (Exception ex)
            {
                iDBTransaction.Rollback();
                throw ex;
            }
            finally
            {
                iDBTransaction.Disconnect();
            }

            return oResult;
        }

        /// <summary>
        /// 解除注浆线整个线上
        /// </summary>
        /// <param name="groutingLineCode">成型线号</param>
        /// <param name="groutingDay">注浆日期</param>
        /// <param name="groutingBatchNo">注浆批次</param>
        /// <param name="sUser">登录帐户</param>
        /// <returns></returns>
        public static ServiceResultEntity UnBindGroutingLineBarCode(string groutingLineCode, string groutingDay, string groutingBatchNo, SUserInfo sUser)
        {
            ServiceResultEntity oResult = new ServiceResultEntity();
            oResult.Data = new DataSet();
            oResult.Status = ServiceResultStatus.Normal;
            // 创建数据库事务实例
            IDBTransaction iDBTransaction = ClsDbFactory.CreateDBTransaction(DataBaseType.Oracle, DataManager.ConnectionString);
            string sSQLCommand = "";
            int iCount = -1;
            // Declared outside the try block so the row count read during validation can be
            // compared with the update count and reused to build the delete.
            DataTable dataTable = new DataTable();
            try
            {
                iDBTransaction.Connect();

                #region 数据校验
                // 读取成型线、注浆日期、注浆批次下的所有注浆信息
                if (oResult.Status == ServiceResultStatus.Normal)
                {
                    // Ordering by mould code makes the numbered parameters built below follow
                    // mould order.
                    sSQLCommand = string.Format(@"
                        SELECT
	                        GROUTINGDAILYID, -- AS 注浆ID,
                            GROUTINGDAILYDETAILID, -- AS 注浆日报明细ID
                            BARCODE, -- AS 产品条码,
                            BEGINNINGFLAG -- AS 在产标识
                        FROM
	                        TP_PM_GROUTINGDAILYDETAIL
                        WHERE
	                        VALUEFLAG = '1' 
	                        AND ACCOUNTID = {0} 
	                        AND GROUTINGLINECODE = :groutingLineCode 
	                        AND GROUTINGDATE = TO_DATE(:groutingDay, 'yyyy-mm-dd') 
	                        AND GROUTINGBATCHNO = :groutingBatchNo
                        ORDER BY
	                        GROUTINGMOULDCODE
                        ", sUser.AccountID);
                    // Loads every valid detail for the line, date and batch. groutingDay must be
                    // 'yyyy-mm-dd' text because Oracle converts it with TO_DATE.
                    dataTable = iDBTransaction.GetSqlResultToDt(sSQLCommand, new IDataParameter[]
                    {
                        CreateParameter("groutingLineCode", groutingLineCode),
                        CreateParameter("groutingDay", groutingDay),
                        CreateParameter("groutingBatchNo", groutingBatchNo)
                    });
                    // 是否有在产产品（只要有一个在产产品就不允许解绑）
                    if (dataTable.Rows.Count > 0)
                    {
                        // DataTable.Select filters the loaded rows in memory, and a single
                        // in-production row blocks the whole line. An empty result is also
                        // rejected as Abnormal in the else branch.
                        if (dataTable.Select(" BEGINNINGFLAG = '1' ").Length == 0)
                        {
                            oResult.Status = ServiceResultStatus.Normal;
                            oResult.Message = "操作成功！";
                        }
                        else
                        {
                            oResult.Status = ServiceResultStatus.Abnormal;
                            oResult.Message = "成型线中有在产产品！";
                        }
                    }
                    else
                    {
                        oResult.Status = ServiceResultStatus.Abnormal;
                        oResult.Message = "成型线没找到注浆记录！";
                    }
                }
                #endregion

                // 清空成型线上的条码
                if (oResult.Status == ServiceResultStatus.Normal)
                {
                    // Uses the same filter as the read above, so in the normal case it updates
                    // exactly the rows just loaded.
                    sSQLCommand = string.Format(@"
                            UPDATE 
                                TP_PM_GROUTINGDAILYDETAIL
                            SET 
                                BARCODE = null
                            WHERE 
	                        VALUEFLAG = '1' 
	                        AND ACCOUNTID = {0} 
	                        AND GROUTINGLINECODE = :groutingLineCode 
	                        AND GROUTINGDATE = TO_DATE(:groutingDay, 'yyyy-mm-dd') 
	                        AND GROUTINGBATCHNO = :groutingBatchNo
                        ", sUser.AccountID);
                    iCount = iDBTransaction.ExecuteNonQuery(sSQLCommand, new IDataParameter[]
                    {
                        CreateParameter("groutingLineCode", groutingLineCode),
                        CreateParameter("groutingDay", groutingDay),
                        CreateParameter("groutingBatchNo", groutingBatchNo)
                    });
                    // The number of updated rows must equal the number of rows read; any
                    // difference ends in DataBaseError and rollback.
                    if (iCount == dataTable.Rows.Count)
                    {
                        oResult.Status = ServiceResultStatus.Normal;
                        oResult.Message = "操作成功！";
                    }
                    else
                    {
                        oResult.Status = ServiceResultStatus.DataBaseError;
                        oResult.Message = "条码更新失败！";
                    }
                }
                // The delete uses the barcodes read before the clear, because the detail rows no
                // longer hold them after the update above.
                if (oResult.Status == ServiceResultStatus.Normal)
                {
                    // 删除条码使用记录
                    string sBarCode = string.Empty;
                    string sDailyDtlId = string.Empty;
                    List<IDataParameter> barCodeParameters = new List<IDataParameter>();
                    List<IDataParameter> dailyDtlIdParameters = new List<IDataParameter>();
                    // Builds one numbered placeholder per row for each IN list. With two rows, the
                    // SQL gets BARCODE IN (:barCode0,:barCode1) and GROUTINGDAILYDETAILID IN
                    // (:dailyDtlId0,:dailyDtlId1).
                    for (int i = 0; i < dataTable.Rows.Count; i++)
                    {
                        if (i > 0)
                        {
                            sBarCode += ",";
                            sDailyDtlId += ",";
                        }
                        sBarCode += ":barCode" + i;
                        // A row with no barcode holds DBNull, whose ToString() is an empty string.
                        // Oracle treats an empty string as NULL, so such an entry matches no usage
                        // record.
                        barCodeParameters.Add(CreateParameter("barCode" + i, dataTable.Rows[i]["BARCODE"].ToString()));
                        sDailyDtlId += ":dailyDtlId" + i;
                        dailyDtlIdParameters.Add(CreateParameter("dailyDtlId" + i, dataTable.Rows[i]["GROUTINGDAILYDETAILID"].ToString()));
                    }
                    // Barcode parameters go before detail ID parameters, following the order of
                    // the placeholders in the SQL text.
                    barCodeParameters.AddRange(dailyDtlIdParameters);
                    // The two IN lists are matched independently. A usage record is deleted if its
                    // barcode is in the first list and its detail ID is in the second, not
                    // necessarily from the same detail row.
                    sSQLCommand = string.Format(@"
                            DELETE 
	                            TP_PM_USEDBARCODE 
                            WHERE 
	                            ACCOUNTID = {0}
	                            AND BARCODE IN ({1})
                                AND GROUTINGDAILYDETAILID IN ({2})
                        ", sUser.AccountID, sBarCode, sDailyDtlId);
                    iCount = iDBTransaction.ExecuteNonQuery(sSQLCommand, barCodeParameters.ToArray());
                    // At least one usage record must be deleted. If none is found, the status
                    // becomes DataBaseError and the cleared barcodes are rolled back as well.
                    if (iCount > 0)
                    {
                        oResult.Status = ServiceResultStatus.Normal;
                        oResult.Message = "操作成功！";
                    }
                    else
                    {
                        oResult.Status = ServiceResultStatus.DataBaseError;
                        oResult.Message = "条码使用记录删除失败！";
                    }
                }

                // The line-wide barcode clear and the usage-record delete are committed together
                // or not at all.
                if (oResult.Status == ServiceResultStatus.Normal)
                    iDBTransaction.Commit();
                else
                    iDBTransaction.Rollback();
            }
            catch (Exception ex)
            {
                iDBTransaction.Rollback();
                throw ex;
            }
            finally
            {
                iDBTransaction.Disconnect();
            }

            return oResult;
        }

        /// <summary>
        /// 报损撤销
        /// </summary>
        /// <param name="groutingDailyDetailId"></param>
        /// <param name="sUser"></param>
        /// <returns></returns>
        public static ServiceResultEntity SetGroutingScrap(string groutingDailyDetailId, string scrapFlag, SUserInfo sUser)
        {
            ServiceResultEntity oResult = new ServiceResultEntity();
            oResult.Data = new DataSet();
            oResult.Status = ServiceResultStatus.Normal;
            // 创建数据库事务实例
            IDBTransaction iDBTransaction = ClsDbFactory.CreateDBTransaction(DataBaseType.Oracle, DataManager.ConnectionString);
            string sSQLCommand = "";
            int iCount = -1;
            try
            {
                iDBTransaction.Connect();

                #region 数据校验
                if (oResult.Status == ServiceResultStatus.Normal)
                {
                    // scrapFlag is the flag being requested. The check rejects a detail that is in
                    // production or already carries that flag, so repeating the same request fails
                    // with Abnormal. A missing detail counts 0 and passes here, but it fails at
                    // the final update.
                    sSQLCommand = string.Format(
                        @"
                        SELECT 
                            COUNT(GROUTINGDAILYDETAILID) 
                        FROM
                            TP_PM_GROUTINGDAILYDETAIL
                        WHERE 
                            ACCOUNTID = {0}
                            AND (BEGINNINGFLAG = '1' OR SCRAPFlAG = :scrapFlag) 
                            AND GROUTINGDAILYDETAILID = :groutingDailyDetailId
                        ", sUser.AccountID);
                    iCount = Convert.ToInt32(iDBTransaction.GetSqlResultToStr(sSQLCommand, new IDataParameter[]
                    {
                        CreateParameter("scrapFlag", scrapFlag),
                        CreateParameter("groutingDailyDetailId", groutingDailyDetailId)
                    }));
                    if (iCount == 0)
                    {
                        oResult.Status = ServiceResultStatus.Normal;
                        oResult.Message = "操作成功！";
                    }
                    else
                    {
                        oResult.Status = ServiceResultStatus.Abnormal;
                        oResult.Message = "产品已在产或报损撤销重复操作！";
                    }
                }
                #endregion

                // 更新条码使用记录
                if (oResult.Status == ServiceResultStatus.Normal)
                {
                    // scrapFlag "1" sets the usage record to status 2. Any other value, including
                    // null, sets it back to 1, the status written at bind time.
                    int barCodeStatus = scrapFlag == "1" ? 2 : 1;
                    sSQLCommand = string.Format(@"
                            UPDATE 
	                            TP_PM_USEDBARCODE 
                            SET
                                BARCODESTATUS = {0}
                            WHERE 
	                            ACCOUNTID = {1}
                                AND BARCODESTATUS <> -1
	                            AND GROUTINGDAILYDETAILID = :groutingDailyDetailId
                        ", barCodeStatus, sUser.AccountID);
                    iCount = iDBTransaction.ExecuteNonQuery(sSQLCommand, new IDataParameter[]
                    {
                        CreateParameter("groutingDailyDetailId", groutingDailyDetailId)
                    });
                    // Records with BARCODESTATUS -1 are skipped. Zero or one updated row is
                    // accepted, so a detail with no usage record can still be flagged; more than
                    // one row ends in DataBaseError.
                    if (iCount == 1 || iCount == 0)
                    {
                        oResult.Status = ServiceResultStatus.Normal;
                        oResult.Message = "操作成功！";
                    }
                    else
                    {
                        oResult.Status = ServiceResultStatus.DataBaseError;
                        oResult.Message = "条码使用记录更新失败！";
                    }
                }

                if (oResult.Status == ServiceResultStatus.Normal)
                {
                    // scrapType is spliced into the SQL as text: the quoted literal '0' when
                    // scrapping, or the keyword null when reverting, which clears SCRAPTYPE.
                    string scrapType = scrapFlag == "1" ? "'0'" : "null";
                    sSQLCommand = string.Format(@"
                            UPDATE 
                                TP_PM_GROUTINGDAILYDETAIL
                            SET 
                                SCRAPFlAG = :scrapFlag,
                                SCRAPTYPE = {0}
                            WHERE 
                                ACCOUNTID = {1}
                                AND GROUTINGDAILYDETAILID = :groutingDailyDetailId
                        ", scrapType, sUser.AccountID);
                    // The same scrapFlag value the caller passed is written to the detail, so the
                    // stored flag is exactly that value.
                    iCount = iDBTransaction.ExecuteNonQuery(sSQLCommand, new IDataParameter[]
                    {
                        CreateParameter("scrapFlag", scrapFlag),
                        CreateParameter("groutingDailyDetailId", groutingDailyDetailId)
                    });
                    // Exactly one detail row must change; otherwise the usage-record update above
                    // is rolled back too.
                    if (iCount == 1)
                    {
                        oResult.Status = ServiceResultStatus.Normal;
                        oResult.Message = "操作成功！";
                    }
                    else
                    {
                        oResult.Status = ServiceResultStatus.DataBaseError;
                        oResult.Message = "没有更新任何数据！";
                    }
                }

                if (oResult.Status == ServiceResultStatus.Normal)
                    iDBTransaction.Commit();
                else
                    iDBTransaction.Rollback();
            }
            catch (Exception ex)
            {
                iDBTransaction.Rollback();
                throw ex;
            }
            finally
            {
                iDBTransaction.Disconnect();
            }

            return oResult;
        }
        /// <summary>
        /// 根据条码获取注浆信息
        /// </summary>
        /// <param name="barCode"></param>
        /// <param name="sUser"></param>
        /// <returns></returns>
        public static ServiceResultEntity GetGroutingDailyDetail(string barCode, SUserInfo sUser)
        {
            ServiceResultEntity oResult = new ServiceResultEntity();
            oResult.Data = new DataSet();
            oResult.Status = ServiceResultStatus.Normal;
            // 创建数据库事务实例
            IDBTransaction iDBTransaction = ClsDbFactory.CreateDBTransaction(DataBaseType.Oracle, DataManager.ConnectionString);
            string sSQLCommand = "";
            try
            {
                // The transaction is used only for reads here. It is connected and later
                // disconnected, with no commit or rollback issued.
                iDBTransaction.Connect();

                if (oResult.Status == ServiceResultStatus.Normal)
                {
                    // The LEFT JOINs keep the detail row even when the goods, logo, daily header
                    // or dictionary entry is missing, leaving those columns null.
                    // NOGROUTINGRREASON is returned both as the raw ID and as the dictionary
                    // value.
                    sSQLCommand = string.Format(
                    @"
                        SELECT
                            d.GROUTINGLINECODE, --AS 成型线编码,
                            d.GROUTINGDATE, --AS 注浆日期,
	                        d.GROUTINGDAILYID , --AS 注浆ID,
                            d.GROUTINGDAILYDETAILID, -- AS 注浆日报明细ID
                            d.GROUTINGBATCHNO ,-- AS 注浆批次,
	                        m.USERCODE ,-- AS 成型工号,
	                        m.MONITORCODE ,-- AS 成型班长,
	                        d.GROUTINGMOULDCODE,-- AS 模具编号,
	                        g.GOODSCODE,-- AS 产品编码,
	                        o.LOGONAME,-- AS 产品商标,
	                        d.GROUTINGFLAG,-- AS 注浆标识,
                            d.NOGROUTINGRREASON AS NOGROUTINGRREASONID, -- 未注浆原因ID
	                        y.DICTIONARYVALUE AS NOGROUTINGRREASON, -- AS 未注浆原因
	                        d.BARCODE,-- AS 绑定条码,
	                        d.SCRAPFLAG,-- AS 损坯标识,
                            d.BEGINNINGFLAG -- AS 在产标识
                        FROM
	                        TP_PM_GROUTINGDAILYDETAIL d	
	                        LEFT JOIN TP_MST_GOODS g ON g.GOODSID = d.GOODSID
	                        LEFT JOIN TP_MST_LOGO o ON o.LOGOID = d.LOGOID
	                        LEFT JOIN TP_PM_GROUTINGDAILY m ON m.GROUTINGDAILYID = d.GROUTINGDAILYID
	                        LEFT JOIN TP_MST_DATADICTIONARY y ON y.DICTIONARYID = d.NOGROUTINGRREASON
                        WHERE
	                        d.VALUEFLAG = '1' 
	                        AND d.ACCOUNTID = {0} 
							AND d.BARCODE = :barCode
                        ", sUser.AccountID);
                    DataTable groutingDailyDetail = iDBTransaction.GetSqlResultToDt(sSQLCommand, new IDataParameter[]
                    {
                        CreateParameter("barCode", barCode)
                    });
                    // Callers find the results in the DataSet by table name. The detail table is
                    // added even when empty, so a NoResult response still carries it.
                    groutingDailyDetail.TableName = "GroutingDailyDetail";
                    oResult.Data.Tables.Add(groutingDailyDetail);
                    if (groutingDailyDetail.Rows.Count == 0)
                    {
                        oResult.Status = ServiceResultStatus.NoResult;
                        oResult.Message = "没有查询结果！";
                    }
                    else
                    {
                        oResult.Status = ServiceResultStatus.Normal;
                        oResult.Message = "操作成功！";
                    }
                }
                // 获取成型线信息
                if (oResult.Status == ServiceResultStatus.Normal)
                {
                    // If several valid details share the barcode, only the first row's line code
                    // is used.
                    string groutingLineCode = oResult.Data.Tables["GroutingDailyDetail"].Rows[0]["GROUTINGLINECODE"].ToString();

                    // CANMANYTIMES comes from the line's mould type. The operator and monitor
                    // codes come from two separate joins on TP_MST_USER.
                    sSQLCommand = string.Format(@"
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
                            AND l.GROUTINGLINECODE = :groutingLineCode
                        ", sUser.AccountID);
                    DataTable groutingLine = iDBTransaction.GetSqlResultToDt(sSQLCommand, new IDataParameter[]
                    {
                        CreateParameter("groutingLineCode", groutingLineCode)
                    });
                    groutingLine.TableName = "GroutingLine";
                    // This table is added only when a detail was found. A NoResult from the first
                    // query therefore returns one table, and a NoResult from this query returns
                    // two.
                    oResult.Data.Tables.Add(groutingLine);
                    if (groutingLine.Rows.Count == 0)
                    {
                        oResult.Status = ServiceResultStatus.NoResult;
                        oResult.Message = "没有查询结果！";
                    }
                    else
                    {
                        oResult.Status = ServiceResultStatus.Normal;
                        oResult.Message = "操作成功！";
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is rethrown to the caller; the Disconnect in finally still runs
                // first.
                throw ex;
            }
            finally
            {
                iDBTransaction.Disconnect();
            }

            return oResult;
        }
    }
}

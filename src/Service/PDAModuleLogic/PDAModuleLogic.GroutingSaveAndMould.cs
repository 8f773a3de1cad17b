/*
 * Records grouting work on forming lines and reads it back by mould. SetGroutingLineDetail checks
 * that the user is assigned to the line and finds or creates the user's shift setting for the
 * date. It then writes one daily header and its per-mould detail rows for each grouting round, and
 * advances the line's batch counter, all in one Oracle transaction that commits only if every step
 * left the status at Succeed. SetGroutingLineGrouting later rewrites the flag and reason on
 * existing detail rows, and the Get methods list a mould's batch numbers and detail rows for a day
 * or step to the next mould on the same line and batch. Every statement is built as SQL text, with
 * text values passed through EscapeSqlText and numeric values through ToSqlNumber.
 */
using System;
using System.Globalization;
using System.Data;
using Brisalin.IBOSS.PRD.Basics.DataAccess;
using static Brisalin.IBOSS.PRD.Basics.BaseResources.Constant;
using Brisalin.IBOSS.PRD.WCF.DataModels;
using Brisalin.IBOSS.PRD.Service.DataModels;
using Brisalin.IBOSS.PRD.Service.DKIBOSSPRDLogic;
using Newtonsoft.Json.Linq;

namespace Brisalin.IBOSS.PRD.Service.PDAModuleLogic
{
    public partial class PDAModuleLogic
    {
        /// <summary>
        /// 成型注浆明细录入保存
        /// </summary>
        /// <returns></returns>
        public static ServiceResultEntity SetGroutingLineDetail(string groutingData, SUserInfo sUser)
        {
            // Entry point for a grouting record; groutingData is a JSON object read for
            // GROUTINGLINECODE, GROUTINGDATE (yyyy-mm-dd, used in both DATE literals and to_date),
            // GROUTINGTIMES and a GROUTINGLINEDETAIL array of objects with GROUTINGMOULDCODE,
            // GROUTINGFLAG and an optional NOGROUTINGRREASON. Status starts at Succeed so the
            // first check block runs, and each later block runs only while the status is still
            // Succeed.
            ServiceResultEntity tResult = new ServiceResultEntity();
            tResult.Data = new DataSet();
            tResult.Status = ServiceResultStatus.Succeed;

            // The connection and transaction are shared by every statement below, so the shift
            // insert, the daily inserts and the line update either all commit or all roll back
            // together.
            IDBTransaction tDBTransaction = ClsDbFactory.CreateDBTransaction(DataBaseType.Oracle, DataManager.ConnectionString);
            String tSql = "";

            // Reused as a scratch count: first the number of matching line users, then the return
            // value of the executed statements.
            int tGroutingLineCount = -1;
            // -1 marks "not looked up yet"; it stays -1 when the line-user check fails, which
            // keeps the auto-create block below (which tests for 0) from running in that case.
            int tClassesSettingID = -1;

            try
            {
                tDBTransaction.Connect();

                // A malformed JSON string throws here, which reaches the outer catch and is
                // rethrown after the finally block disconnects.
                JObject tGroutingData = JObject.Parse(groutingData);

                //判断该成型线是否已配置当前员工，如未配置 返回-100
                if (tResult.Status == ServiceResultStatus.Succeed)
                {
                    // Counts users with this user code assigned to an active line with the given
                    // code in the caller's account; the inner join to TP_PC_GROUTINGUSER means a
                    // line with no assigned users also counts 0.
                    tSql = string.Format(@"
                        SELECT
	                        COUNT(c.USERID)
                        FROM
	                        TP_PC_GROUTINGLINE l
	                        INNER JOIN TP_PC_GROUTINGUSER u ON l.GROUTINGLINEID = u.GROUTINGLINEID
	                        LEFT JOIN TP_MST_USER c ON u.USERID = c.USERID 
                        WHERE
	                        l.VALUEFLAG = '1' 
                            AND l.ACCOUNTID = {0}
	                        AND l.GROUTINGLINECODE = '{1}'
	                        AND c.USERCODE = '{2}'
                        ", sUser.AccountID, EscapeSqlText(tGroutingData["GROUTINGLINECODE"].ToString()), EscapeSqlText(sUser.UserCode));
                    tGroutingLineCount = Convert.ToInt32(tDBTransaction.GetSqlResultToStr(tSql));
                    // A zero count fails the request; any positive count passes, including counts
                    // above 1.
                    if (tGroutingLineCount == 0)
                    {
                        tResult.Status = ServiceResultStatus.Failed_NoResult;
                        tResult.Message = "当前成型线没有配置当前员工！";
                    }
                    else
                    {
                        tResult.Status = ServiceResultStatus.Succeed;
                        tResult.Message = "操作成功！";
                    }

                }

                //判断当前人员是否有班次配置，如未配置 返回-100
                if (tResult.Status == ServiceResultStatus.Succeed)
                {
                    // NVL(MAX(...),0) makes the query always return one row, giving 0 instead of
                    // an empty result when the user has no active shift setting on that date, so
                    // the conversion below always has a value to parse.
                    tSql = string.Format(@"
                        SELECT 
	                        NVL(MAX(CLASSESSETTINGID),0) AS CLASSESSETTINGID
                        FROM
                            TP_PC_CLASSESSETTING
                        WHERE 
                            ACCOUNTID = {0}
	                        AND VALUEFLAG = '1'
	                        AND ACCOUNTDATE = DATE '{1}'
	                        AND USERCODE = '{2}'
                        ", sUser.AccountID, EscapeSqlText(tGroutingData["GROUTINGDATE"].ToString()), EscapeSqlText(sUser.UserCode));
                    tClassesSettingID = Convert.ToInt32(tDBTransaction.GetSqlResultToStr(tSql));
                    // A found ID is used for every insert below; 0 sets the status to
                    // Failed_NoResult, but the next block then creates a setting and switches the
                    // status back to Succeed, so this failure only survives if that creation
                    // throws.
                    if (tClassesSettingID > 0)
                    {
                        tResult.Status = ServiceResultStatus.Succeed;
                        tResult.Message = "操作成功！";
                    }
                    else
                    {
                        // This message is overwritten when automatic creation succeeds.
                        tResult.Status = ServiceResultStatus.Failed_NoResult;
                        tResult.Message = "没有班次配置！";
                    }
                }

                //如果当前人员没有班次配置 自动生成班次配置
                if (tClassesSettingID == 0)
                {
                    //获取班次ID
                    try
                    {
                        // The new shift setting ID is drawn from the sequence before the insert,
                        // so the same value can be written into both the setting row and its
                        // detail rows within one block.
                        tClassesSettingID = Convert.ToInt32(tDBTransaction.GetSqlResultToStr("SELECT SEQ_PC_ClASSESSETTING_ID.NEXTVAL FROM DUAL"));


                        // The two inserts are wrapped in one anonymous PL/SQL block so they run in
                        // a single round trip.
                        tSql = "BEGIN";

                        //插入班次配置表取
                        tSql += string.Format(@"
                            INSERT INTO TP_PC_CLASSESSETTING 
                                ( 
                                    CLASSESSETTINGID, ACCOUNTDATE, USERID, USERCODE, 
                                    ACCOUNTID, CREATEUSERID, UPDATEUSERID 
                                )
                            VALUES 
	                            (
		                            {0},-- CLASSESSETTINGID select SEQ_PC_ClASSESSETTING_ID.Nextval FROM DUAL;
		                            to_date('{1}','yyyy-mm-dd'),-- ACCOUNTDATE
                                    {2},--USERID
		                            '{3}',-- USERCODE
		                            {4},--ACCOUNTID
		                            {5},--CREATEUSERID
		                            {6} --UPDATEUSERID
	                            );
                         ", tClassesSettingID, EscapeSqlText(tGroutingData["GROUTINGDATE"].ToString()), sUser.UserID, EscapeSqlText(sUser.UserCode), sUser.AccountID, sUser.UserID, sUser.UserID);

                        //插入班次明细表
                        tSql += string.Format(@"
                            INSERT INTO TP_PC_CLASSESDETAIL (
	                            CLASSESSETTINGID,ACCOUNTDATE,
	                            USERID,USERCODE,STAFFID,STAFFSTATUS,ACCOUNTID,
	                            VALUEFLAG,CREATEUSERID,UPDATEUSERID,
	                            UJOBSID,SJOBSID,UJOBSNUM 
                            )
                            SELECT
	                            {0},--CLASSESSETTINGID 班次ID
		                        to_date('{1}','yyyy-mm-dd'),-- ACCOUNTDATE
	                            {2},--USERID
	                            '{3}',--USERCODE
	                            s.STAFFID,--STAFFID
	                            h.STAFFSTATUS,--STAFFSTATUS 员工状态
	                            {4},--ACCOUNTID
	                            '1',--VALUEFLAG
	                            {5},--CREATEUSERID
	                            {6},--UPDATEUSERID
	                            s.UJOBSID,--UJOBSID 工号工种ID
	                            h.JOBS,--SJOBSID 员工工种ID
	                            ( SELECT COUNT( DISTINCT UJOBSID ) FROM TP_MST_USERSTAFF WHERE USERID = '{7}' ) -- UJOBSNUM 工号工种个数
                            FROM
	                            TP_MST_USERSTAFF s
	                            LEFT JOIN TP_HR_STAFF h ON h.STAFFID = s.STAFFID 
                            WHERE
	                            s.USERID = {8}
                            ;
                        ", tClassesSettingID, EscapeSqlText(tGroutingData["GROUTINGDATE"].ToString()), sUser.UserID, EscapeSqlText(sUser.UserCode), sUser.AccountID, sUser.UserID, sUser.UserID, sUser.UserID, sUser.UserID);


                        // The detail insert copies one row per TP_MST_USERSTAFF entry of the user,
                        // and UJOBSNUM stores how many distinct job types that user has; a user
                        // with no staff rows gets a setting row but no detail rows.
                        tSql += "END;";
                        // Runs inside the shared transaction, so a later failure still rolls this
                        // shift setting back.
                        tDBTransaction.ExecuteNonQuery(tSql);

                        tResult.Status = ServiceResultStatus.Succeed;
                        tResult.Message = "操作成功！";
                    }
                    catch
                    {
                        // Any exception from the sequence read or the inserts is swallowed and
                        // turned into a failure status, so the transaction is rolled back at the
                        // end instead of the exception propagating.
                        tResult.Status = ServiceResultStatus.Failed_NoResult;
                        tResult.Message = "自动配置班次失败！";
                    }
                }

                //保存注浆数据
                if (tResult.Status == ServiceResultStatus.Succeed)
                {
                    try
                    {
                        // All header and detail inserts for every round are collected into one
                        // PL/SQL block and executed together after the loops.
                        tSql = "BEGIN";
                        // GROUTINGTIMES is the number of grouting rounds to record; it is parsed
                        // again on each loop test, and a non-integer value throws a
                        // FormatException that the catch below turns into a failure.
                        for (int i = 0; i < Convert.ToInt32(tGroutingData["GROUTINGTIMES"].ToString()); i++)
                        {
                            // Each round gets its own daily ID, read from the sequence before the
                            // text is built so the header and all detail rows of that round share
                            // it.
                            int tGroutingDailyID = Convert.ToInt32(tDBTransaction.GetSqlResultToStr("SELECT SEQ_PM_GROUTINGDAILY_ID.NEXTVAL FROM DUAL"));

                            // The header copies line data from TP_PC_GROUTINGLINE by line code
                            // only; the batch number is LASTGROUTINGBATCHNO + i + 1, so with a
                            // stored value of 5 and two rounds the headers get batches 6 and 7.
                            // This relies on LASTGROUTINGBATCHNO still holding its old value,
                            // which holds because the line update runs only after this block.
                            tSql += string.Format(@"
                            INSERT INTO TP_PM_GROUTINGDAILY (
                                GROUTINGDAILYID,
	                            GROUTINGLINEID,GROUTINGLINECODE,GROUTINGLINENAME,GROUTINGDATE,
                                USERID,MOULDQUANTITY,GMOULDTYPEID,CANMANYTIMES,ACCOUNTID,VALUEFLAG,
	                            CREATEUSERID,UPDATEUSERID,USERCODE,GMOULDSTATUS,
                                CLASSESSETTINGID,GROUTINGBATCHNO,MONITORID,MONITORCODE,HIGHPRESSUREFLAG  
                            ) 
                            SELECT
                                {0},
                                l.GROUTINGLINEID,
                                l.GROUTINGLINECODE,
                                l.GROUTINGLINENAME,
                                DATE '{1}',-- GROUTINGDATE 注浆日期
                                {2},-- USERID 用户ID
                                l.MOULDQUANTITY,
                                l.GMOULDTYPEID,
                                t.CANMANYTIMES, -- CANMANYTIMES 关联 TP_MST_GMOULDTYPE 查询
                                {3},-- ACCOUNTID
                                '1',--VALUEFLAG
                                {4},--CREATEUSERID
                                {5},--UPDATEUSERID
                                '{6}',-- USERCODE
                                l.GMOULDSTATUS,
                                {7}, -- 从 CLASSESSETTINGID 查询
                                l.LASTGROUTINGBATCHNO + {8} + 1, --LASTGROUTINGBATCHNO 批次号 每注一次加1
                                l.MONITORID,
                                m.USERCODE AS MONITORCODE, --MONITORCODE 关联 TP_MST_USER 查询
                                l.HIGHPRESSUREFLAG
                            FROM
	                            TP_PC_GROUTINGLINE l
	                            LEFT JOIN TP_MST_GMOULDTYPE t ON l.GMOULDTYPEID = t.GMOULDTYPEID
	                            LEFT JOIN TP_MST_USER m ON l.MONITORID = m.USERID
                            WHERE
	                            GROUTINGLINECODE = '{9}' --成型线号
                            ;
                        ", tGroutingDailyID, EscapeSqlText(tGroutingData["GROUTINGDATE"].ToString()), sUser.UserID, sUser.AccountID, sUser.UserID, sUser.UserID, EscapeSqlText(sUser.UserCode), tClassesSettingID, i, EscapeSqlText(tGroutingData["GROUTINGLINECODE"].ToString()));

                            // The detail array is parsed again for each round, so the reason
                            // defaults set below apply to a fresh copy each time.
                            JArray tGroutingLineDetail = JArray.Parse(tGroutingData["GROUTINGLINEDETAIL"].ToString());
                            for (int j = 0; j < tGroutingLineDetail.Count; j++)
                            {
                                // Indexing a JObject with a missing key returns null, and calling
                                // ToString on it would throw; storing "null" instead lets the
                                // reason pass through ToSqlNumber, which turns any non-integer
                                // text into SQL NULL.
                                if( tGroutingLineDetail[j]["NOGROUTINGRREASON"] == null)
                                    tGroutingLineDetail[j]["NOGROUTINGRREASON"] = "null";

                                // Each entry copies the active (VALUEFLAG 1, GMOULDSTATUS 1)
                                // line-detail rows matching the line code and the entry's mould
                                // code, so an entry whose mould code matches nothing inserts no
                                // rows without failing. Scrap, special repair, public body and
                                // deliver flags start at '0', the barcode is left empty, and the
                                // batch number uses the same LASTGROUTINGBATCHNO + i + 1 formula
                                // as the header of that round.
                                tSql += string.Format(@"
                                INSERT INTO TP_PM_GROUTINGDAILYDETAIL (
	                                GROUTINGDAILYID,GROUTINGLINEID,GROUTINGLINECODE,GROUTINGLINENAME,GROUTINGLINEDETAILID,
	                                GROUTINGDATE,GROUTINGMOULDCODE,MOULDCODE,GOODSID,GOODSCODE,GOODSNAME,GMOULDSTATUS,
	                                GROUTINGCOUNT,GROUTINGFLAG,NOGROUTINGRREASON,ACCOUNTID,VALUEFLAG,CREATEUSERID,
	                                UPDATEUSERID,USERID,USERCODE,SCRAPFLAG,SPECIALREPAIRFLAG,BARCODE,CLASSESSETTINGID,
	                                ISPUBLICBODY,DELIVERFLAG,GMOULDTYPEID,CANMANYTIMES,GROUTINGBATCHNO,LOGOID,
	                                SCRAPTIME,SCRAPUSER,SCRAPREASONID,SCRAPREASON,MOULDID,SREASONID,SCRAPTYPE,BEGINNINGFLAG 
                                ) SELECT
                                    {0},--GROUTINGDAILYID
                                    d.GROUTINGLINEID,--GROUTINGLINEID
                                    l.GROUTINGLINECODE,--GROUTINGLINECODE
                                    l.GROUTINGLINENAME,--GROUTINGLINENAME
                                    d.GROUTINGLINEDETAILID,--GROUTINGLINEDETAILID
                                    to_date( '{1}', 'yyyy-mm-dd' ),--GROUTINGDATE
                                    d.GROUTINGMOULDCODE,--GROUTINGMOULDCODE
                                    d.MOULDCODE,--MOULDCODE
                                    d.GOODSID,--GOODSID
                                    g.GOODSCODE,--GOODSCODE
                                    g.GOODSNAME,--GOODSNAME
                                    d.GMOULDSTATUS,--GMOULDSTATUS
                                    d.GROUTINGCOUNT,--GROUTINGCOUNT
                                    '{2}',--GROUTINGFLAG
                                    {3}, --NOGROUTINGRREASON  未注浆原因
                                    {4},--ACCOUNTID
                                    '1',--VALUEFLAG
                                    {5},--CREATEUSERID
                                    {6},--UPDATEUSERID
                                    {7},--USERID
                                    '{8}',--USERCODE
                                    '0',--SCRAPFLAG
                                    '0',--SPECIALREPAIRFLAG
                                    null,--BARCODE
                                    {9},--CLASSESSETTINGID
                                    '0',--ISPUBLICBODY
                                    '0',--DELIVERFLAG
                                    l.GMOULDTYPEID,--GMOULDTYPEID
                                    t.CANMANYTIMES,--CANMANYTIMES
                                    l.LASTGROUTINGBATCHNO + {10} + 1, --LASTGROUTINGBATCHNO 批次号 每注一次加1
                                    o.LOGOID,--LOGOID
                                    NULL,--SCRAPTIME
                                    NULL,--SCRAPUSER
                                    NULL,--SCRAPREASONID
                                    NULL,--SCRAPREASON
                                    d.MOULDID,--MOULDID
                                    NULL,--SREASONID
                                    NULL,--SCRAPTYPE
                                    '0' --BEGINNINGFLAG
                                FROM
	                                TP_PC_GROUTINGLINEDETAIL d
	                                LEFT JOIN TP_PC_GROUTINGLINE l ON l.GROUTINGLINEID = d.GROUTINGLINEID
	                                LEFT JOIN TP_MST_GOODS g ON g.GOODSID = d.GOODSID
	                                LEFT JOIN TP_MST_LOGO o ON o.LOGOID = g.LOGOID
	                                LEFT JOIN TP_MST_GMOULDTYPE t ON t.GMOULDTYPEID = l.GMOULDTYPEID 
                                WHERE
                                    d.ACCOUNTID = {11}
	                                AND d.VALUEFLAG = '1' 
	                                AND d.GMOULDSTATUS = 1 
	                                AND l.GROUTINGLINECODE = '{12}' --成型线号
                                    AND d.GROUTINGMOULDCODE = '{13}'
                                ;
                            ", tGroutingDailyID, EscapeSqlText(tGroutingData["GROUTINGDATE"].ToString()), EscapeSqlText(tGroutingLineDetail[j]["GROUTINGFLAG"].ToString()), ToSqlNumber(tGroutingLineDetail[j]["NOGROUTINGRREASON"].ToString()),sUser.AccountID, sUser.UserID, sUser.UserID,sUser.UserID, EscapeSqlText(sUser.UserCode), tClassesSettingID, i, sUser.AccountID, EscapeSqlText(tGroutingData["GROUTINGLINECODE"].ToString()),EscapeSqlText(tGroutingLineDetail[j]["GROUTINGMOULDCODE"].ToString()));
                            }
                        }

                        // Closes the block; since the header insert and its details share one
                        // block, one failing statement in any round fails the whole write.
                        tSql += "END;";


                        // The batch is run once; a database error here is caught below and turned
                        // into Failed_NoResult, so nothing written in this request is committed.
                        tGroutingLineCount = tDBTransaction.ExecuteNonQuery(tSql);

                        tResult.Status = ServiceResultStatus.Succeed;
                        tResult.Message = "操作成功！";
                    }
                    catch
                    {
                        tResult.Status = ServiceResultStatus.Failed_NoResult;
                        tResult.Message = "注浆记录写入失败！";
                    }
                }

                //更新成型线最后注浆日期和已注浆次数
                if (tResult.Status == ServiceResultStatus.Succeed)
                {
                    // Advances LASTGROUTINGBATCHNO by the number of rounds just written, e.g. from
                    // 5 to 7 for two rounds, so the next request numbers its batches from 8, and
                    // records the grouting date as the line's last grouting date. ToSqlNumber
                    // makes a non-integer GROUTINGTIMES become NULL in the arithmetic.
                    tSql = @"
                        UPDATE 
                            TP_PC_GROUTINGLINE
                        SET 
                            LASTGROUTINGDATE = DATE '"+ EscapeSqlText(tGroutingData["GROUTINGDATE"].ToString()) + @"',
                            LASTGROUTINGBATCHNO = LASTGROUTINGBATCHNO + "+ ToSqlNumber(tGroutingData["GROUTINGTIMES"].ToString()) + @"
                        WHERE
                            GROUTINGLINECODE = '"+ EscapeSqlText(tGroutingData["GROUTINGLINECODE"].ToString()) + @"'
                        ";

                    tGroutingLineCount = tDBTransaction.ExecuteNonQuery(tSql);

                    // Zero affected rows, for instance when no line has this code, is treated as a
                    // failure so the inserts above are rolled back as well.
                    if (tGroutingLineCount > 0)
                    {
                        tResult.Status = ServiceResultStatus.Succeed;
                        tResult.Message = "操作成功！";
                    }
                    else
                    {
                        tResult.Status = ServiceResultStatus.Failed_NoResult;
                        tResult.Message = "成型线最后注浆日期和已注浆次数更新失败！";
                    }
                }

                // The single commit point: Succeed at this stage means every block above ran and
                // succeeded; any failure status rolls back the shift setting and the grouting
                // records together.
                if (tResult.Status == ServiceResultStatus.Succeed)
                    tDBTransaction.Commit();
                else
                    tDBTransaction.Rollback();
            }
            catch (Exception er)
            {
                // Exceptions that escape the inner catches, such as connection, JSON or count
                // conversion errors, are rethrown to the caller after the finally block runs.
                throw er;
            }
            finally
            {
                // Runs on both success and exception, so the connection opened at the start is
                // always released.
                tDBTransaction.Disconnect();
            }

            return tResult;
        }


        /// <summary>
        /// 成型注浆明细录入保存
        /// </summary>
        /// <returns></returns>
        public static ServiceResultEntity SetGroutingLineGrouting(string groutingData, SUserInfo sUser)
        {
            // Rewrites GROUTINGFLAG and NOGROUTINGRREASON on existing daily detail rows;
            // groutingData is a JSON array of objects with GROUTINGDAILYDETAILID, GROUTINGFLAG and
            // an optional NOGROUTINGRREASON.
            ServiceResultEntity tResult = new ServiceResultEntity();
            tResult.Data = new DataSet();
            tResult.Status = ServiceResultStatus.Succeed;

            IDBTransaction tDBTransaction = ClsDbFactory.CreateDBTransaction(DataBaseType.Oracle, DataManager.ConnectionString);
            String tSql = "";

            // Holds the return value of the update block; nothing below reads it.
            int tGroutingDaily = 0;
            try
            {
                tDBTransaction.Connect();



                //保存注浆数据
                if (tResult.Status == ServiceResultStatus.Succeed)
                {
                    // An empty string skips all updates but leaves the status at Succeed, so the
                    // call reports success and commits an empty transaction.
                    if (groutingData != "")
                    {
                        try
                        {
                            JArray tGroutingDatas = JArray.Parse(groutingData);

                            // Template for one row's update; each placeholder starts with a colon,
                            // so the column names of the same spelling are left untouched by the
                            // Replace calls below. The flag placeholder sits inside quotes, so the
                            // substituted flag becomes a text literal.
                            string tSqlVal = @"
                            UPDATE TP_PM_GROUTINGDAILYDETAIL
                            SET
                                GROUTINGFLAG = ':GROUTINGFLAG',
                                NOGROUTINGRREASON = :NOGROUTINGRREASON
                            WHERE
                                GROUTINGDAILYDETAILID = :GROUTINGDAILYDETAILID
                            ;
                            ";

                            // The updates for all entries are collected into one PL/SQL block and
                            // run together.
                            tSql = "BEGIN";
                            for (int i = 0; i < tGroutingDatas.Count; i++)
                            {
                                // A missing reason key would make ToString throw; the "null" text
                                // turns into SQL NULL through ToSqlNumber, clearing the stored
                                // reason.
                                if (tGroutingDatas[i]["NOGROUTINGRREASON"] == null)
                                    tGroutingDatas[i]["NOGROUTINGRREASON"] = "null";

                                // A non-integer detail ID becomes NULL, and "= NULL" matches no
                                // row, so that entry updates nothing; a missing
                                // GROUTINGDAILYDETAILID key throws instead and the whole call
                                // fails and rolls back.
                                tSql += tSqlVal
                                    .Replace(":GROUTINGFLAG", EscapeSqlText(tGroutingDatas[i]["GROUTINGFLAG"].ToString()))
                                    .Replace(":NOGROUTINGRREASON", ToSqlNumber(tGroutingDatas[i]["NOGROUTINGRREASON"].ToString()))
                                    .Replace(":GROUTINGDAILYDETAILID", ToSqlNumber(tGroutingDatas[i]["GROUTINGDAILYDETAILID"].ToString()));

                            }
                            tSql += "END;";


                            // A database error in any single update is caught below, so the other
                            // updates in the block are rolled back as well.
                            tGroutingDaily = tDBTransaction.ExecuteNonQuery(tSql);

                            tResult.Status = ServiceResultStatus.Succeed;
                            tResult.Message = "操作成功！";
                        }
                        catch
                        {
                            tResult.Status = ServiceResultStatus.Failed_NoResult;
                            tResult.Message = "注浆记录保存失败！";
                        }
                    }

                    
                   
                }

             

                // Commits only when the updates ran without error; a failure status rolls back
                // every row changed in this call.
                if (tResult.Status == ServiceResultStatus.Succeed)
                    tDBTransaction.Commit();
                else
                    tDBTransaction.Rollback();
            }
            catch (Exception er)
            {
                // Only errors outside the inner try, such as the connection failing, reach here
                // and are rethrown after the connection is released.
                throw er;
            }
            finally
            {
                tDBTransaction.Disconnect();
            }

            return tResult;
        }



        /// <summary>
        /// 获取成型注浆模具注浆批次号
        /// </summary>
        /// <returns></returns>
        public static ServiceResultEntity GetGroutingMouldBatchNo(string groutingMouldCode, string groutingDay, SUserInfo sUser)
        {
            // Lists the distinct grouting batch numbers recorded for one mould code on one day
            // (yyyy-mm-dd) in the caller's account, in ascending order, as table
            // GroutingMouldBatchNo.
            ServiceResultEntity tResult = new ServiceResultEntity();
            tResult.Data = new DataSet();
            tResult.Status = ServiceResultStatus.Succeed;

            // Only one read runs here, so the transaction is never committed or rolled back; it
            // only carries the connection.
            IDBTransaction tDBTransaction = ClsDbFactory.CreateDBTransaction(DataBaseType.Oracle, DataManager.ConnectionString);
            String tSql = "";
            try
            {
                tDBTransaction.Connect();

                if (tResult.Status == ServiceResultStatus.Succeed)
                {
                    // Only active detail rows (VALUEFLAG 1) are counted; DISTINCT collapses the
                    // many rows a mould may have in one batch into one row per batch number.
                    tSql = string.Format(@"
                        SELECT DISTINCT
	                        d.GROUTINGBATCHNO --AS 注浆批次
                        FROM
	                        TP_PM_GROUTINGDAILYDETAIL d 
                        WHERE
	                        d.VALUEFLAG = '1' 
	                        AND d.ACCOUNTID = {0} 
	                        AND d.GROUTINGMOULDCODE = '{1}' 
	                        AND d.GROUTINGDATE = DATE '{2}' 
                        ORDER BY
	                        d.GROUTINGBATCHNO
                        ", sUser.AccountID, EscapeSqlText(groutingMouldCode), EscapeSqlText(groutingDay));

                    // The table is added even when it is empty, so callers always find
                    // GroutingMouldBatchNo in the DataSet and must check the status to tell "no
                    // batches" apart.
                    DataTable tDt = tDBTransaction.GetSqlResultToDt(tSql);
                    tDt.TableName = "GroutingMouldBatchNo";
                    tResult.Data.Tables.Add(tDt);

                    if (tDt.Rows.Count == 0)
                    {
                        tResult.Status = ServiceResultStatus.Failed_NoResult;
                        tResult.Message = "没有查询结果！";
                    }
                    else
                    {
                        tResult.Status = ServiceResultStatus.Succeed;
                        tResult.Message = "操作成功！";
                    }
                }

            }
            catch (Exception er)
            {
                throw er;
            }
            finally
            {
                tDBTransaction.Disconnect();
            }

            return tResult;
        }


        /// <summary>
        /// 获取成型注浆模具注浆批次注浆情况
        /// </summary>
        /// <returns></returns>
        public static ServiceResultEntity GetGroutingMouldGrouting(string groutingMouldCode, string groutingDay, string groutingBatchNo, SUserInfo sUser)
        {
            // Returns the detail rows of one mould on one day as table GroutingMouldDetail,
            // optionally limited to one batch; an empty groutingBatchNo returns every batch of
            // that day.
            ServiceResultEntity tResult = new ServiceResultEntity();
            tResult.Data = new DataSet();
            tResult.Status = ServiceResultStatus.Succeed;

            IDBTransaction tDBTransaction = ClsDbFactory.CreateDBTransaction(DataBaseType.Oracle, DataManager.ConnectionString);
            String tSql = "";
            try
            {
                tDBTransaction.Connect();

                if (tResult.Status == ServiceResultStatus.Succeed)
                {
                    // USERCODE and MONITORCODE come from the daily header row that each detail
                    // belongs to. The stored reason ID is returned as NOGROUTINGRREASONID, and its
                    // dictionary text takes the name NOGROUTINGRREASON, so the column name the
                    // client reads holds text here rather than the ID that SetGroutingLineGrouting
                    // writes back.
                    tSql = string.Format(@"
                        SELECT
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
	                        AND d.GROUTINGMOULDCODE = '{1}' 
	                        AND d.GROUTINGDATE = DATE '{2}' 
                        ", sUser.AccountID, EscapeSqlText(groutingMouldCode), EscapeSqlText(groutingDay));
                    // The batch filter is appended after the WHERE clause; a non-numeric batch
                    // becomes "= NULL", which matches no row and so gives Failed_NoResult.
                    if (!string.IsNullOrEmpty(groutingBatchNo))
                        tSql += (" AND d.GROUTINGBATCHNO = " + ToSqlNumber(groutingBatchNo));

                    // The table is added even when empty; the status tells callers whether any
                    // rows were found.
                    DataTable tDt = tDBTransaction.GetSqlResultToDt(tSql);
                    tDt.TableName = "GroutingMouldDetail";
                    tResult.Data.Tables.Add(tDt);

                    if (tDt.Rows.Count == 0)
                    {
                        tResult.Status = ServiceResultStatus.Failed_NoResult;
                        tResult.Message = "没有查询结果！";
                    }
                    else
                    {
                        tResult.Status = ServiceResultStatus.Succeed;
                        tResult.Message = "操作成功！";
                    }
                }

            }
            catch (Exception er)
            {
                throw er;
            }
            finally
            {
                tDBTransaction.Disconnect();
            }

            return tResult;
        }



        /// <summary>
        /// 获取成型注浆模具注浆批次注浆情况下一个模具明细
        /// </summary>
        /// <returns></returns>
        public static ServiceResultEntity GetGroutingMouldGroutingNext(string groutingMouldCode, string groutingDay, string groutingBatchNo, SUserInfo sUser)
        {
            // Finds the next mould after groutingMouldCode on the same line, day and batch that
            // was grouted, is not scrapped and has no barcode yet, and returns its detail rows.
            // The batch-number table for the given mould is added to the result first.
            ServiceResultEntity tResult = new ServiceResultEntity();
            tResult.Data = new DataSet();
            tResult.Status = ServiceResultStatus.Succeed;

            IDBTransaction tDBTransaction = ClsDbFactory.CreateDBTransaction(DataBaseType.Oracle, DataManager.ConnectionString);
            String tSql = "";
            // Stays empty unless the candidate query finds rows, and the last step is skipped
            // while it is empty.
            string tGroutingMouldCodeNext = "";

            try
            {
                tDBTransaction.Connect();

                //获取注浆批次号
                if (tResult.Status == ServiceResultStatus.Succeed)
                {
                    // GetGroutingMouldBatchNo opens its own connection; its result is passed to
                    // AddServiceResultEntity together with this method's result, and the status is
                    // checked again before the next query runs.
                    AddServiceResultEntity(tResult, GetGroutingMouldBatchNo(groutingMouldCode, groutingDay, sUser));
                }

                //获取模具编码成型线未注浆情况下的下一模具模具编码
                if (tResult.Status == ServiceResultStatus.Succeed)
                {
                    // The line is found through a scalar subquery on the given mould, day and
                    // batch; candidates are detail rows on that line with GROUTINGFLAG '1',
                    // SCRAPFLAG '0' and no barcode, sorted by mould code. The given mould itself
                    // is among them if it still qualifies.
                    tSql = string.Format(@"
                        SELECT
	                        d.GROUTINGMOULDCODE -- AS 模具编号
                        FROM
	                        TP_PM_GROUTINGDAILYDETAIL d
	                        LEFT JOIN TP_PC_GROUTINGLINE l ON l.GROUTINGLINEID = d.GROUTINGLINEID 
                        WHERE
	                        d.VALUEFLAG = '1' 
	                        AND d.ACCOUNTID = {0} 
	                        AND d.GROUTINGLINECODE = ( SELECT GROUTINGLINECODE FROM TP_PM_GROUTINGDAILYDETAIL WHERE GROUTINGMOULDCODE = '{1}' AND GROUTINGDATE = DATE '{2}' AND GROUTINGBATCHNO = {3} ) 
	                        AND d.GROUTINGDATE = DATE '{4}' 
	                        AND d.GROUTINGBATCHNO = {5}
                            AND d.GROUTINGFLAG = '1' -- 注浆标识
                            AND d.SCRAPFLAG = '0'  -- 损坯标识
                            AND d.BARCODE is null
                        ORDER BY d.GROUTINGMOULDCODE
                        ", sUser.AccountID, EscapeSqlText(groutingMouldCode), EscapeSqlText(groutingDay), ToSqlNumber(groutingBatchNo), EscapeSqlText(groutingDay), ToSqlNumber(groutingBatchNo));
                    // This table is used only to choose the next mould code and is not added to
                    // the result.
                    DataTable tDt = tDBTransaction.GetSqlResultToDt(tSql);
                    

                    if (tDt.Rows.Count == 0)
                    {
                        tResult.Status = ServiceResultStatus.Failed_NoResult;
                        tResult.Message = "没有查询结果！";
                    }
                    else
                    {
                        tResult.Status = ServiceResultStatus.Succeed;
                        tResult.Message = "操作成功！";
                        // Defaults to the smallest candidate, so the choice wraps around when no
                        // code is larger than the current one.
                        tGroutingMouldCodeNext = tDt.Rows[0]["GROUTINGMOULDCODE"].ToString();
                        //获取模具编码大于当前模具编码 且模具编码最小值
                        for (int i=0;i<tDt.Rows.Count;i++)
                        {
                            // Takes the first candidate that compares greater than the current
                            // code; with candidates A01, A03, A05 and current A03 this gives A05,
                            // and with current A05 no code is greater, so the default A01 is kept.
                            if (string.Compare(tDt.Rows[i]["GROUTINGMOULDCODE"].ToString(), groutingMouldCode) > 0)
                            {
                                tGroutingMouldCodeNext = tDt.Rows[i]["GROUTINGMOULDCODE"].ToString();
                                break;
                            }
                        }
                    }
                }

                //获取当前厂区-年-天-注浆批次-模具编号的注浆数据
                if (tResult.Status == ServiceResultStatus.Succeed && tGroutingMouldCodeNext != "")
                {
                    // Loads the chosen mould's rows for the same day and batch through
                    // GetGroutingMouldGrouting, which uses its own connection and adds
                    // GroutingMouldDetail to the result.
                    AddServiceResultEntity(tResult, GetGroutingMouldGrouting(tGroutingMouldCodeNext, groutingDay, groutingBatchNo, sUser));
                }

                
            }
            catch (Exception er)
            {
                throw er;
            }
            finally
            {
                tDBTransaction.Disconnect();
            }

            return tResult;
        }

        /// <summary>
        /// SQL文本值转义（单引号）
        /// </summary>
        private static string EscapeSqlText(string value)
        {
            // Doubles each single quote so the value can sit inside a quoted SQL literal, e.g. A'1
            // becomes A''1; a null input stays null, which string.Format and concatenation render
            // as empty text.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// SQL数值格式化，非整数时返回NULL
        /// </summary>
        private static string ToSqlNumber(string value)
        {
            // Only whole numbers in the long range pass; NumberStyles.Integer accepts surrounding
            // spaces and a leading sign, so " -7 " gives "-7".
            long tNumber;
            if (long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out tNumber))
                return tNumber.ToString(CultureInfo.InvariantCulture);
            // Decimals such as "4.5", words such as "null", empty text and values beyond the long
            // range all become the SQL keyword NULL rather than throwing.
            return "NULL";
        }
    }
}

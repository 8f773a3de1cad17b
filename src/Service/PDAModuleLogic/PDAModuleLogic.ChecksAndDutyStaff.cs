/*
 * Runs read-only Oracle queries behind handheld screens: permission checks for fixed function-code
 * prefixes, check-record listings, staff and shift lookups, and tracing which procedure, job and
 * staff member are tied to a defect on a barcode. Each method opens its own connection from the
 * factory, runs one to three statements, rethrows any exception and closes the connection in
 * finally, so calls share no state and need no set order. Results are either an int flag (1 when
 * at least one row matches, else 0) or a DataSet, sometimes with renamed tables copied into a new
 * DataSet. The duty lookups line up: GetDutyProcedureByBarCode yields classessettingid and
 * DutyProcedureID columns matching the inputs of GetDutyJobsCodeByUser, whose JobsID column
 * matches the input of GetDutyStaffByUserIDAndJobs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Brisalin.IBOSS.PRD.Basics.DataAccess;
using Brisalin.IBOSS.PRD.Service.DataModels;
using Oracle.DataAccess.Client;
using Brisalin.IBOSS.PRD.WCF.DataModels;
using Brisalin.IBOSS.PRD.WCF.DataModels.HRModule;
using Brisalin.IBOSS.PRD.Basics.DataAccess.Oracle;

namespace Brisalin.IBOSS.PRD.Service.PDAModuleLogic
{
    public partial class PDAModuleLogic
    {
        /// <summary>
        /// 通过用户id判断访问权限
        /// </summary>
        /// <param name="userInfo"></param>
        /// <returns></returns>
        public static int GetInCheckedFuntion(SUserInfo userInfo)
        {
            // The connection is created inside the call and held in a local, so each call works on
            // its own connection.
            IDBConnection dbc = ClsDbFactory.CreateDBConnection(DataBaseType.Oracle, DataManager.ConnectionString);

            try
            {
                dbc.Open();

                // Each right is paired with the function of the same code, or with every function
                // when the right code is '[ALL]'. Because the WHERE tests F columns, rights with
                // no function row drop out, so the outer join acts as an inner join. instr(code,
                // prefix) = 1 keeps codes that start with the prefix: '06080201' passes, while a
                // code that only contains '060802' further in does not.
                string strSql = @" SELECT F.Functionlevel,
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
                                AND F.FunctionCode NOT LIKE  '0102%' and instr(F.FunctionCode, '060802') = 1 /*F.FunctionCode='060802'*/";

                // The user ID is added as literal text, so for UserID 57 the query ends with " AND
                // R.UserID =  57", limiting the match to that user's own rights.
                strSql += " AND R.UserID =  " + userInfo.UserID;


                // No parameters are passed because the only variable value is already written into
                // the SQL text.
                DataSet dsResult = dbc.GetSqlResultToDs(strSql, null);

                // Only the existence of a row matters; the selected columns are never read. One
                // matching right, or an '[ALL]' right with one active function under the prefix,
                // gives 1.
                if (dsResult != null && dsResult.Tables[0].Rows.Count > 0)
                {
                    return 1;
                }
                else
                {
                    return 0;
                }
            }
            catch (Exception ex)
            {
                // Database errors reach the caller; the finally block still runs first.
                throw ex;
            }
            finally
            {
                // Close is tried only when the connection is open, so if Open itself threw,
                // nothing is closed.
                if (dbc.ConnState == ConnectionState.Open)
                {
                    dbc.Close();
                }
            }
        }

        #region 入仓登记 AND 入仓质检

        /// <summary>
        /// 查看入仓记录 入仓登记 与入仓质检列表
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="sUserInfo"></param>
        /// <returns></returns>
        public static DataSet GetAllInChecked(InCheckedEntity entity, SUserInfo sUserInfo)
        {
            var dbc = ClsDbFactory.CreateDBConnection(DataBaseType.Oracle, DataManager.ConnectionString);

            try
            {
                dbc.Open();

                // All filtering is done by the stored procedure from these eight values; this
                // method adds no condition of its own.
                OracleParameter[] param = new OracleParameter[8];

                param[0] = new OracleParameter("in_inCheckedNo", OracleDbType.NVarchar2, entity.InCheckedNo, ParameterDirection.Input);
                param[1] = new OracleParameter("in_inCheckedName", OracleDbType.NVarchar2, entity.InCheckedName, ParameterDirection.Input);
                param[2] = new OracleParameter("in_remarks", OracleDbType.NVarchar2, entity.Remarks, ParameterDirection.Input);
                param[3] = new OracleParameter("in_begindate", OracleDbType.Date, entity.BeginDate, ParameterDirection.Input);
                param[4] = new OracleParameter("in_enddate", OracleDbType.Date, entity.EndDate, ParameterDirection.Input);
                // The ref cursor output has no input value; the procedure's result rows come back
                // through it.
                param[5] = new OracleParameter("out_result", OracleDbType.RefCursor, ParameterDirection.Output);
                param[6] = new OracleParameter("in_accountID", OracleDbType.Int32, sUserInfo.AccountID, ParameterDirection.Input);
                param[7] = new OracleParameter("in_userID", OracleDbType.Int32, sUserInfo.UserID, ParameterDirection.Input);

                // The DataSet from the procedure is returned as is, with no table renamed.
                var ds = dbc.ExecStoredProcedure("PRO_PM_GetInCheckedPDA", param);

                return ds;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (dbc.ConnState == ConnectionState.Open)
                {
                    dbc.Close();
                }
            }
        }

        /// <summary>
        /// 查询员工信息
        /// </summary>
        /// <param name="searchStaffEntity"></param>
        /// <param name="sUserInfo"></param>
        /// <returns></returns>
        public static DataSet SearchStaffInfo(SearchStaffEntity searchStaffEntity, SUserInfo sUserInfo)
        {
            var dbc = ClsDbFactory.CreateDBConnection(DataBaseType.Oracle, DataManager.ConnectionString);

            try
            {
                dbc.Open();

                // The base query keeps only the caller's account and staff with status 1 or 2, so
                // the labels for 0 and 3 never show up. (:jobs is null) switches the job filter
                // off when no job is given. Left joins keep staff whose job, organization or post
                // row is missing, with null names. Sel is a constant 0 on every row.
                string strSql = @" SELECT Staff.Staffid,Staff.Staffname,Staff.Organizationid,  Staff.Jobs,Staff.Staffstatus,Staff.Staffcode, Staff.Post,  (CASE Staff.staffStatus  WHEN 0 THEN '未入职'  WHEN 1 THEN '试用 '  WHEN 2 THEN '转正'  WHEN 3 THEN '离职'  ELSE '' END) AS staffStatusName,  Jobs.Jobsname,Org.Organizationname,Org.OrganizationFullName,Post.PostName,0 Sel  FROM TP_HR_Staff Staff  LEFT JOIN TP_MST_Jobs Jobs ON  Jobs.Jobsid = Staff.Jobs   LEFT JOIN TP_MST_Organization Org ON Org.Organizationid = Staff.Organizationid   LEFT JOIN TP_MST_Post Post on Post.Postid = Staff.Post   WHERE Staff.Accountid = :accountID   AND Staff.Staffstatus in(1,2)  AND (Staff.Jobs = :jobs OR :jobs is null)";
                
                List<OracleParameter> conditionParams = new List<OracleParameter>();

                #region 根据条件获取结果

                // Staff code is an exact match, added only when a non-empty code is given.
                if(!string.IsNullOrEmpty(searchStaffEntity.StaffCode))
                {
                    strSql += " AND Staff.Staffcode = :staffCode";
                    conditionParams.Add(new OracleParameter(":staffCode", OracleDbType.Varchar2, searchStaffEntity.StaffCode, ParameterDirection.Input));
                }

                if (!string.IsNullOrEmpty(searchStaffEntity.StaffName))
                {
                    // The name is a contains-match built in SQL from the bound value: 'ab' matches
                    // 'cabd'. An empty name adds no clause.
                    strSql += " AND Staff.Staffname like '%' || :staffName || '%'";
                    conditionParams.Add(new OracleParameter(":staffName", OracleDbType.Varchar2, searchStaffEntity.StaffName, ParameterDirection.Input));
                }

                #endregion



                // The :jobs placeholder appears twice in the base text, and two entries are
                // supplied for it.
                OracleParameter[] param = new OracleParameter[3];

                param[0] = new OracleParameter(":accountID", OracleDbType.Int32, sUserInfo.AccountID, ParameterDirection.Input);
                param[1] = new OracleParameter(":jobs", OracleDbType.Int32, searchStaffEntity.Jobs, ParameterDirection.Input);
                param[2] = new OracleParameter(":jobs", OracleDbType.Int32, searchStaffEntity.Jobs, ParameterDirection.Input);

                // The three base entries come first, then the optional ones in the order their
                // clauses were appended.
                List<OracleParameter> allParams = new List<OracleParameter>(param);
                allParams.AddRange(conditionParams);

                var ds = dbc.GetSqlResultToDs(strSql, allParams.ToArray());

                return ds;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (dbc.ConnState == ConnectionState.Open)
                {
                    dbc.Close();
                }
            }
        }

        /// <summary>
        /// 取得员工班次数据
        /// </summary>
        /// <param name="uCode"></param>
        /// <param name="sUserInfo"></param>
        /// <returns></returns>
        public static DataSet GetClassesSetting(string uCode, SUserInfo sUserInfo)
        {
            var dbc = ClsDbFactory.CreateDBConnection(DataBaseType.Oracle, DataManager.ConnectionString);
            try
            {
                dbc.Open();
                // A DataTable can belong to only one DataSet at a time, so each query's table is
                // copied before it is added here.
                DataSet ds = new DataSet();

                // Returns the user row for this code and account, plus the account date from
                // fun_cmn_getaccountdate and the remarks of that user's highest-ID class setting
                // on that date. If the user has no setting that day, max gives null, nvl turns it
                // into 0, and remarks is null unless a setting with ID 0 exists.
                string strSql = @"select userid,username,usercode,fun_cmn_getaccountdate(:accountid) as accountdate,
                            (select tp_pc_classessetting.remarks from tp_pc_classessetting where tp_pc_classessetting.classessettingid in
                        (select nvl(max(classessettingID),0) classessettingID from tp_pc_classessetting where tp_pc_classessetting.usercode=:usercode 
                        and tp_pc_classessetting.accountdate=fun_cmn_getaccountdate(:accountid))) as remarks
                    from tp_mst_user where usercode=:usercode and accountid=:accountid";
                OracleParameter[] param = new OracleParameter[2];
                param[0] = new OracleParameter(":accountid", OracleDbType.Int32, sUserInfo.AccountID, ParameterDirection.Input);
                param[1] = new OracleParameter(":usercode", OracleDbType.Varchar2, uCode, ParameterDirection.Input);
                var dataSet = dbc.GetSqlResultToDs(strSql, param);
                // Table1 is added only when the user code is found in this account, so callers
                // cannot count on Table1 being present.
                if (dataSet != null && dataSet.Tables[0].Rows.Count > 0)
                {
                    dataSet.Tables[0].TableName = "Table1";
                    ds.Tables.Add(dataSet.Tables[0].Copy());
                }

                // Loads the detail rows of the same latest class setting for the current account
                // date. The inner join to the staff status table drops detail rows whose status
                // has no entry there. SjobsId comes back under the alias jobs.
                strSql = @" SELECT classesDetail.ClassesSettingID, classesDetail.StaffID,classesDetail.Createtime, classesDetail.UjobsId UjobsId,classesDetail.SjobsId jobs,classesDetail.Remarks,classesDetail.CreateUserID, classesDetail.UpdateTime,CUser.Username createUserName, Jobs.Jobsname,Muser.Organizationid,Org.Organizationname,Staff.Staffname,Staff.Staffcode, status.staffstatusname AS staffStatusName,classesDetail.staffStatus,UJobs.JobsName as UJobsName,classesDetail.Ujobsid as UJobsId  FROM TP_PC_ClassesDetail classesDetail  LEFT JOIN TP_MST_User MUser ON MUser.UserId = classesDetail.UserID  LEFT JOIN TP_MST_User CUser ON CUser.UserId = classesDetail.CreateUserID  LEFT JOIN TP_MST_Jobs Jobs ON  Jobs.Jobsid = classesDetail.SjobsId  LEFT JOIN TP_MST_Organization Org ON Org.Organizationid = Muser.Organizationid  LEFT JOIN TP_HR_Staff Staff ON staff.staffid = classesDetail.Staffid  LEFT JOIN TP_MST_UserStaff userStaff ON classesDetail.STAFFID = userStaff.Staffid and classesDetail.Userid = userStaff.UserId LEFT JOIN TP_MST_JOBS UJobs ON classesDetail.Ujobsid = UJobs.Jobsid Inner JOIN TP_SYS_StaffStatus status on classesDetail.Staffstatus = status.staffstatusid WHERE classesDetail.AccountID = :accountID  AND classesDetail.ClassesSettingID = (select nvl(max(classessettingID),0) classessettingID from tp_pc_classessetting where tp_pc_classessetting.usercode=:usercode and tp_pc_classessetting.accountdate=fun_cmn_getaccountdate(:accountID))";


                param = new OracleParameter[2];

                param[0] = new OracleParameter(":accountID", OracleDbType.Int32, sUserInfo.AccountID, ParameterDirection.Input);
                param[1] = new OracleParameter(":usercode", OracleDbType.Varchar2, uCode, ParameterDirection.Input);
                dataSet = dbc.GetSqlResultToDs(strSql, param);


                // When the setting has detail rows they become Table2 and the method returns at
                // once; the fallback below runs only when no rows are found.
                if (dataSet != null && dataSet.Tables[0].Rows.Count > 0)
                {
                    dataSet.Tables[0].TableName = "Table2";
                    ds.Tables.Add(dataSet.Tables[0].Copy());
                    return ds;
                }

                // The fallback lists active staff (status 1 or 2) linked to this user code through
                // TP_MST_UserStaff, with an empty Remarks and the job from that link. Its columns
                // differ from the detail query (no ClassesSettingID or CreateUserName, for
                // example), so Table2 can have either shape.
                strSql = @" SELECT Staff.Staffid,Staff.Staffname,Staff.Organizationid,  Staff.Jobs,Staff.Staffstatus,Staff.Staffcode,'' Remarks,  (CASE Staff.staffStatus  WHEN 0 THEN '未入职'  WHEN 1 THEN '试用 '  WHEN 2 THEN '转正'  WHEN 3 THEN '离职'  ELSE '' END) AS staffStatusName,  Jobs.Jobsname,Org.Organizationname,TUserJobs.Jobsname as UJobsName,TUserJobs.JobsId as UJobsId  FROM TP_HR_Staff Staff   LEFT JOIN TP_MST_Jobs Jobs ON Jobs.Jobsid = Staff.Jobs   LEFT JOIN TP_MST_Organization Org ON Org.Organizationid = Staff.Organizationid   LEFT JOIN TP_MST_UserStaff TUserStaff on TUserStaff.StaffID = Staff.StaffID   LEFT JOIN TP_MST_User TUser on TUserStaff.Userid = TUser.Userid  LEFT JOIN TP_MST_Jobs TUserJobs on TUserJobs.Jobsid = TUserStaff.Ujobsid  WHERE Staff.Accountid = :accountID   AND TUser.UserCode  = :UserCode  AND Staff.Staffstatus in(1,2)";

                param = new OracleParameter[2];

                param[0] = new OracleParameter(":accountID", OracleDbType.Int32, sUserInfo.AccountID, ParameterDirection.Input);
                param[1] = new OracleParameter(":UserCode", OracleDbType.Varchar2, uCode, ParameterDirection.Input);

                dataSet = dbc.GetSqlResultToDs(strSql, param);


                // This Table2 is added even when it has no rows. A user with no setting for the
                // day and no linked staff gets Table1 and an empty Table2.
                dataSet.Tables[0].TableName = "Table2";
                ds.Tables.Add(dataSet.Tables[0].Copy());

                return ds;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (dbc.ConnState == ConnectionState.Open)
                {
                    dbc.Close();
                }
            }
        }

        /// <summary>
        /// 取得用户全部功能权限
        /// </summary>
        /// <param name="userInfo"></param>
        /// <returns></returns>
        public static DataSet GetUserAllFunction(SUserInfo userInfo)
        {
            // SYSTEM and ADMIN, in any letter case (for example 'admin'), get null before any
            // connection is made. Callers must handle null apart from an empty table.
            if (userInfo.UserCode.ToUpper() == "SYSTEM" || userInfo.UserCode.ToUpper() == "ADMIN")
            {
                return null;
            }
            // The connection is created only after the special-user check, so those users never
            // open one.
            var dbc = ClsDbFactory.CreateDBConnection(DataBaseType.Oracle, DataManager.ConnectionString);

            try
            {
                dbc.Open();

                OracleParameter[] param = new OracleParameter[1];
                param[0] = new OracleParameter(":UserID", OracleDbType.Int32, userInfo.UserID, ParameterDirection.Input);
                // Lists active PDA functions for which the user holds a right whose code starts
                // with the function's code, or an '[ALL]' right. Parent entries therefore show up
                // as well: a right '06200101' makes '0620', '062001' and '06200101' visible when
                // those rows exist and are flagged. The CASE gives fixed labels to the listed
                // codes; other codes keep functionname through to_char. Rows are sorted by
                // functionlevel.
                string strSql = @"SELECT F.FunctionCode, f.functionlevel,
        CASE WHEN F.FunctionCode='060401' THEN '产品报损'
            WHEN F.FunctionCode='060202' THEN '条码变更'
            WHEN F.FunctionCode='0404' THEN '班次配置'
            WHEN F.FunctionCode='060802' THEN '在产盘点'
            WHEN F.FunctionCode='06230103' THEN '成型盘点'
            WHEN F.FunctionCode='0609' THEN '成品撤销'
            WHEN F.FunctionCode='0610' THEN '损坯撤销'
            WHEN F.FunctionCode='0611' THEN '公坯设定'
            WHEN F.FunctionCode='070205' THEN '产成品质量分析表'
            WHEN F.FunctionCode='0615' THEN '计件撤销'
            WHEN F.FunctionCode='061601' THEN '交坯撤销'
            WHEN F.FunctionCode='070205' THEN '产成品质量分析表'
            WHEN F.FunctionCode='060203' THEN '商标设定'
            WHEN F.FunctionCode='062001' THEN '半成品检验'
            WHEN F.FunctionCode='06200101' THEN '半检登记'
            WHEN F.FunctionCode='06200102' THEN '复检登记'
            WHEN F.FunctionCode='06200103' THEN '撤销复检'
            WHEN F.FunctionCode='0614' THEN '条码恢复'
            WHEN F.FunctionCode='0622' THEN '产成品交接'
            WHEN F.FunctionCode='062201' THEN '交接'
            WHEN F.FunctionCode='062202' THEN '撤销'
            WHEN F.FunctionCode='062203' THEN '变更单号'
            WHEN F.FunctionCode='060204' THEN '条码补打'
            WHEN F.FunctionCode='0626' THEN '抽查记录'
            WHEN F.FunctionCode='062601' THEN '品保抽查'
            ELSE to_char(f.functionname) END functionname
   FROM TP_SYS_Function F WHERE F.ValueFlag = '1'  AND F.IS_PDA = '1' 
   AND EXISTS (SELECT 1
                FROM TP_MST_UserRight R
               WHERE R.UserID = :UserID
                 AND (instr(R.FunctionCode , F.FunctionCode) = 1 OR R.FunctionCode = '[ALL]')) Order by f.functionlevel";

                // The query result is returned unchanged; its single table is left with its
                // default name.
                var result = dbc.GetSqlResultToDs(strSql, param);
                return result;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (dbc.ConnState == ConnectionState.Open)
                {
                    dbc.Close();
                }
            }
        }

        /// <summary>
        /// 通过用户id判断访问权限
        /// </summary>
        /// <param name="userInfo"></param>
        /// <returns></returns>
        public static int GetIntoKilnCheckEditFuntion(SUserInfo userInfo)
        {
            IDBConnection dbc = ClsDbFactory.CreateDBConnection(DataBaseType.Oracle, DataManager.ConnectionString);

            try
            {
                dbc.Open();

                // Same check as GetInCheckedFuntion, but with the prefix '061801': '06180102'
                // passes and '0618' does not.
                string strSql = @" SELECT F.Functionlevel,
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
                                AND F.FunctionCode NOT LIKE  '0102%' and instr(F.FunctionCode, '061801') = 1 /*F.FunctionCode='061801'*/";

                // As in GetInCheckedFuntion, the user ID is written into the text, so no
                // parameters are bound below.
                strSql += " AND R.UserID =  " + userInfo.UserID;

                DataSet dsResult = dbc.GetSqlResultToDs(strSql, null);

                // Returns 1 for any matching row and 0 otherwise; the row contents are not used.
                if (dsResult != null && dsResult.Tables[0].Rows.Count > 0)
                {
                    return 1;
                }
                else
                {
                    return 0;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (dbc.ConnState == ConnectionState.Open)
                {
                    dbc.Close();
                }
            }
        }

        /// <summary>
        /// 通过用户id判断访问权限
        /// </summary>
        /// <param name="userInfo"></param>
        /// <returns></returns>
        public static int GetNormalCheckEditFuntion(SUserInfo userInfo)
        {
            IDBConnection dbc = ClsDbFactory.CreateDBConnection(DataBaseType.Oracle, DataManager.ConnectionString);

            try
            {
                dbc.Open();

                // Same check again, with the prefix '061901'.
                string strSql = @" SELECT F.Functionlevel,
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
                                AND F.FunctionCode NOT LIKE  '0102%' and instr(F.FunctionCode, '061901') = 1 /*F.FunctionCode='061901'*/";

                // The user ID is added as literal text, which narrows the match to this user's
                // rights.
                strSql += " AND R.UserID =  " + userInfo.UserID;

                DataSet dsResult = dbc.GetSqlResultToDs(strSql, null);

                // Returns 1 when at least one matching right exists and 0 otherwise.
                if (dsResult != null && dsResult.Tables[0].Rows.Count > 0)
                {
                    return 1;
                }
                else
                {
                    return 0;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (dbc.ConnState == ConnectionState.Open)
                {
                    dbc.Close();
                }
            }
        }


        /// <summary>
        /// 根据条码 计算所负责的工序
        /// </summary>
        /// <param name="barcode"></param>
        /// <param name="defectid"></param>
        /// <param name="accountid"></param>
        /// <returns></returns>
        public static DataSet GetDutyProcedureByBarCode(string barcode, int defectid, int accountid)
        {
            IDBConnection dbc = ClsDbFactory.CreateDBConnection(DataBaseType.Oracle, DataManager.ConnectionString);

            try
            {
                dbc.Open();

                // The result holds two tables: TProcedure, then TP_PC_DefectProcedureJobs.
                DataSet dsResult = new DataSet();

                // Selects the active production-in records of this barcode in the account whose
                // procedure is set up for the defect in TP_PC_DefectProcedureJobs. A barcode
                // recorded twice at such a procedure gives two rows, sorted by ProductionDataID.
                // Each row carries the class setting and user that recorded it, which the later
                // duty lookups take as input.
                string strSql = @"SELECT pdin.ProductionDataID
      ,pdin.ProcedureID      AS DutyProcedureID
      ,pdin.ProcedureCode    AS DutyProcedureCode
      ,pdin.ProcedureName    AS DutyProcedureName
      ,pdin.NodeType
      ,pdin.ModelType
      ,pdin.classessettingid
      ,pdin.userid
      ,pdin.usercode
      ,pdin.username
  FROM TP_PM_ProductionDataIn pdin
 WHERE pdin.valueflag = '1'
   AND pdin.accountid = :accountid
   AND pdin.Barcode = :Barcode
   AND EXISTS (SELECT 1
          FROM TP_PC_DefectProcedureJobs dpJobs
         WHERE dpJobs.DefectID = :DefectID
           AND pdin.ProcedureID = dpJobs.ProcedureID)
 ORDER BY pdin.ProductionDataID";

                OracleParameter[] param = new OracleParameter[3];

                param[0] = new OracleParameter(":accountid", OracleDbType.Int32, accountid, ParameterDirection.Input);
                param[1] = new OracleParameter(":Barcode", OracleDbType.Varchar2, barcode, ParameterDirection.Input);
                param[2] = new OracleParameter(":DefectID", OracleDbType.Int32, defectid, ParameterDirection.Input);

                DataSet ds = dbc.GetSqlResultToDs(strSql, param);
                // The table is renamed on the query's own DataSet before the copy, so the copy
                // keeps the name callers look for.
                ds.Tables[0].TableName = "TProcedure";

                // Loads every procedure and job pair set up for the defect, whatever the barcode,
                // so the caller can match TProcedure rows to their jobs.
                strSql = "select procedureid,jobsid from TP_PC_DefectProcedureJobs where TP_PC_DefectProcedureJobs.Defectid=:Defectid";

                param = new OracleParameter[1];
                // Only a name and value are given here, so the Oracle type is inferred from the
                // int value.
                param[0] = new OracleParameter(":Defectid", defectid);

                DataSet ds1 = dbc.GetSqlResultToDs(strSql, param);
                ds1.Tables[0].TableName = "TP_PC_DefectProcedureJobs";

                // Copies are added because the query tables still belong to ds and ds1.
                if (!dsResult.Tables.Contains("TProcedure"))
                {
                    dsResult.Tables.Add(ds.Tables[0].Copy());
                }

                if (!dsResult.Tables.Contains("TP_PC_DefectProcedureJobs"))
                {
                    dsResult.Tables.Add(ds1.Tables[0].Copy());
                }

                return dsResult;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (dbc.ConnState == ConnectionState.Open)
                {
                    dbc.Close();
                }
            }
        }

        /// <summary>
        /// 根据班次和工序代码计算出所负责人
        /// </summary>
        /// <param name="classesSettingID"></param>
        /// <param name="defectid"></param>
        /// <param name="procedureID"></param>
        /// <returns></returns>
        public static DataSet GetDutyJobsCodeByUser(int classesSettingID, int defectid, int procedureID)
        {
            IDBConnection dbc = ClsDbFactory.CreateDBConnection(DataBaseType.Oracle, DataManager.ConnectionString);

            try
            {
                dbc.Open();

                // Finds the jobs in one class setting that are set up for this defect and
                // procedure, by matching each active detail's UJobsID to the configured jobsid.
                // DISTINCT merges repeats: three details with the same user and job give one row.
                // The left join leaves the job columns null when no job row exists. Rows are
                // sorted by JobsCode.
                string strSql = @"SELECT DISTINCT cd.UserID, jobs.JobsID, jobs.JobsName, jobs.JobsCode
  FROM TP_PC_DefectProcedureJobs dpjobs
 INNER JOIN tp_pc_classesdetail cd
    ON cd.ujobsid = dpjobs.jobsid AND cd.valueflag = '1'
  LEFT JOIN TP_MST_Jobs jobs
    ON cd.UJobsID = jobs.JobsID
 WHERE dpjobs.procedureid = :procedureid
   AND dpjobs.defectid = :defectid
   AND cd.classessettingid = :classessettingid
   order by jobs.JobsCode";

                OracleParameter[] param = new OracleParameter[3];

                param[0] = new OracleParameter(":procedureid", OracleDbType.Int32, procedureID, ParameterDirection.Input);
                param[1] = new OracleParameter(":defectid", OracleDbType.Int32, defectid, ParameterDirection.Input);
                param[2] = new OracleParameter(":classessettingid", OracleDbType.Int32, classesSettingID, ParameterDirection.Input);

                // Returned as is; an empty table means no detail in that setting holds a matching
                // job.
                var ds = dbc.GetSqlResultToDs(strSql, param);

                return ds;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (dbc.ConnState == ConnectionState.Open)
                {
                    dbc.Close();
                }
            }
        }

        /// <summary>
        /// 根据班次和工种取得工序负责人信息
        /// </summary>
        /// <param name="classesSettingID"></param>
        /// <param name="jobsID"></param>
        /// <returns></returns>
        public static DataSet GetDutyStaffByUserIDAndJobs(int classesSettingID, int jobsID)
        {
            IDBConnection dbc = ClsDbFactory.CreateDBConnection(DataBaseType.Oracle, DataManager.ConnectionString);

            try
            {
                dbc.Open();

                // Lists staff from active detail rows of the class setting whose UJobsID equals
                // jobsID. The inner join drops details whose staff row is missing or inactive.
                // SJobsID shows each staff member's own job next to the matched one. Rows are
                // sorted by StaffCode.
                string strSql = @"select TP_HR_Staff.StaffID,
                                     TP_HR_Staff.StaffCode,
                                     TP_HR_Staff.StaffName,
                                     TP_HR_Staff.StaffStatus,
                                     tp_pc_classesdetail.SJobsID
                                      from tp_pc_classesdetail 
                                      inner join TP_HR_Staff on tp_pc_classesdetail.StaffID =
                                                               TP_HR_Staff.StaffID
                                     where tp_pc_classesdetail.ClassesSettingID=:classesSettingID
                                       and tp_pc_classesdetail.valueflag = '1'
                                       and TP_HR_Staff.valueflag = '1'
                                       and tp_pc_classesdetail.UJobsID = :JobsID
                                     order by TP_HR_Staff.StaffCode
                                    ";

                OracleParameter[] param = new OracleParameter[2];

                param[0] = new OracleParameter(":classesSettingID", OracleDbType.Int32, classesSettingID, ParameterDirection.Input);
                param[1] = new OracleParameter(":JobsID", OracleDbType.Int32, jobsID, ParameterDirection.Input);                

                // The DataSet is returned unchanged; a setting with no matching staff gives an
                // empty table.
                var ds = dbc.GetSqlResultToDs(strSql, param);

                return ds;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (dbc.ConnState == ConnectionState.Open)
                {
                    dbc.Close();
                }
            }
        }

        #endregion 入仓登记 AND 入仓质检



        #region 品保干部检验

        /// <summary>
        /// 查看干部检验记录
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="sUserInfo"></param>
        /// <returns></returns>
        public static DataSet GetAllGBChecked(InCheckedEntity entity, SUserInfo sUserInfo)
        {
            var dbc = ClsDbFactory.CreateDBConnection(DataBaseType.Oracle, DataManager.ConnectionString);

            try
            {
                dbc.Open();

                // Lists active checks in the caller's account created within the date range.
                // Number, name and remarks filters are substring tests that switch off when their
                // value is null: '12' matches 'GB0120'. The EXISTS clause keeps only checks whose
                // user list includes the caller. Newest IDs come first.
                string strSql = @"SELECT gbc.GBCheckedID
      ,gbc.GBCheckedNo
      ,gbc.GBcheckname
      ,gbc.AccountDate
      ,gbc.Remarks
      ,gbc.CreateTime
      ,u.UserName      AS CreateUserName
      ,u.UserCode      AS CreateUserCode
  FROM Tp_Pm_Groutingchecked gbc
  LEFT JOIN TP_MST_USER u
    ON gbc.Createuserid = u.userid
 WHERE gbc.valueflag = '1'
   AND gbc.accountid = :accountid
   AND (:CheckedNo IS NULL OR instr(gbc.GBCheckedNo, :CheckedNo) > 0)
   AND gbc.CreateTime >= :begindate
   AND gbc.CreateTime <= :enddate
   AND (:CheckedName IS NULL OR instr(gbc.gbcheckname, :CheckedName) > 0)
   AND (:remarks IS NULL OR instr(gbc.remarks, :remarks) > 0)
   AND EXISTS (SELECT 1
          FROM tp_pm_gbcheckeduser
         WHERE userid = :userid
           AND GBCheckedID = gbc.gbCheckedID)
 ORDER BY gbc.gbCheckedID DESC";


                // Seven values are supplied, one per name, even though :CheckedNo, :CheckedName
                // and :remarks each appear twice in the text.
                OracleParameter[] param = new OracleParameter[7];

                param[0] = new OracleParameter(":CheckedNo", OracleDbType.NVarchar2, entity.InCheckedNo, ParameterDirection.Input);
                param[1] = new OracleParameter(":CheckedName", OracleDbType.NVarchar2, entity.InCheckedName, ParameterDirection.Input);
                param[2] = new OracleParameter(":remarks", OracleDbType.NVarchar2, entity.Remarks, ParameterDirection.Input);
                // Both ends are inclusive and compared with the time of day: an end date of 00:00
                // on a day leaves out a check created at 09:30 that same day.
                param[3] = new OracleParameter(":begindate", OracleDbType.Date, entity.BeginDate, ParameterDirection.Input);
                param[4] = new OracleParameter(":enddate", OracleDbType.Date, entity.EndDate, ParameterDirection.Input);
                param[5] = new OracleParameter(":accountid", OracleDbType.Int32, sUserInfo.AccountID, ParameterDirection.Input);
                // This user ID drives only the membership test in tp_pm_gbcheckeduser; it does not
                // match the creator column.
                param[6] = new OracleParameter(":userid", OracleDbType.Int32, sUserInfo.UserID, ParameterDirection.Input);

                var ds = dbc.GetSqlResultToDs(strSql, param);

                return ds;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (dbc.ConnState == ConnectionState.Open)
                {
                    dbc.Close();
                }
            }
        }

        #endregion 品保干部检验
    }
}

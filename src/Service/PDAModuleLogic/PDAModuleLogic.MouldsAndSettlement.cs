/*
 * Read-only Oracle queries behind the handheld screens for mould stocktaking, mould details,
 * moulding-machine status buttons, moulding lines and the moulding-worker settlement. Each method
 * opens its own connection or transaction from DataManager.ConnectionString, binds its inputs as
 * OracleParameters, and returns a DataTable, DataSet or ServiceResultEntity. Each closes the
 * connection in a finally block only if it is still open, so no connection is shared between
 * calls. The two settlement methods first check that the caller's user code names a moulding
 * worker, then call a stored procedure whose ref cursors come back as named tables.
 */
using System;
using System.Linq;
using System.Data;
using Oracle.DataAccess.Client;
using Brisalin.IBOSS.PRD.Basics.DataAccess;
using Brisalin.IBOSS.PRD.WCF.DataModels;
using Brisalin.IBOSS.PRD.Service.DataModels;
using static Brisalin.IBOSS.PRD.Basics.BaseResources.Constant;

namespace Brisalin.IBOSS.PRD.Service.PDAModuleLogic
{
    public partial class PDAModuleLogic
    {
        #region PDA经销商自定义－添加模具盘点单
        /// <summary>
        /// 根据输入条件查询出模具盘点条码列表
        /// </summary>
        /// <param name="entity">输入实体</param>
        /// <param name="sUserInfo">用户实体</param>
        /// <returns></returns>
        public static DataSet GetAllMouldChecked(InCheckedEntity entity, SUserInfo sUserInfo)
        {
            // The connection is created here but only opened inside the try, so the finally block
            // checks ConnState before closing.
            var connection = ClsDbFactory.CreateDBConnection(DataBaseType.Oracle, DataManager.ConnectionString);

            try
            {
                connection.Open();

                // A filter is switched off when its bound value is null, and Oracle treats an
                // empty string as NULL, so an empty input also means "no filter". Number, name and
                // remarks match as substrings because instr returns 0 when the text is absent.
                // Both CreateTime bounds are inclusive. The EXISTS clause keeps only stocktakes
                // that tp_pc_mouldcheckeduser links to the calling user. Rows come newest ID
                // first.
                string sql = @"SELECT gbc.CheckedID
      ,gbc.CheckedNo
      ,gbc.checkname
      ,gbc.AccountDate
      ,gbc.Remarks
      ,gbc.CreateTime
      ,u.UserName      AS CreateUserName
      ,u.UserCode      AS CreateUserCode
  FROM tp_pc_mouldchecked gbc
  LEFT JOIN TP_MST_USER u
    ON gbc.Createuserid = u.userid
 WHERE gbc.valueflag = '1'
   AND gbc.accountid = :accountid
   AND (:CheckedNo IS NULL OR instr(gbc.CheckedNo, :CheckedNo) > 0)
   AND gbc.CreateTime >= :begindate
   AND gbc.CreateTime <= :enddate
   AND (:CheckedName IS NULL OR instr(gbc.checkname, :CheckedName) > 0)
   AND (:remarks IS NULL OR instr(gbc.remarks, :remarks) > 0)
   AND EXISTS (SELECT 1
          FROM tp_pc_mouldcheckeduser
         WHERE userid = :userid
           AND CheckedID = gbc.CheckedID)
 ORDER BY gbc.CheckedID DESC";

                // Account and user come from the logged-in SUserInfo, not from the entity, so a
                // caller cannot widen the search beyond its own account and assignments.
                var parms = new OracleParameter[] {
                    new OracleParameter (":CheckedNo", OracleDbType.NVarchar2, entity.InCheckedNo, ParameterDirection.Input),
                    new OracleParameter (":CheckedName", OracleDbType.NVarchar2, entity.InCheckedName, ParameterDirection.Input),
                    new OracleParameter (":remarks", OracleDbType.NVarchar2, entity.Remarks, ParameterDirection.Input),
                    new OracleParameter (":begindate", OracleDbType.Date, entity.BeginDate, ParameterDirection.Input),
                    new OracleParameter (":enddate", OracleDbType.Date, entity.EndDate, ParameterDirection.Input),
                    new OracleParameter (":accountid", OracleDbType.Int32, sUserInfo.AccountID, ParameterDirection.Input),
                    new OracleParameter (":userid", OracleDbType.Int32, sUserInfo.UserID, ParameterDirection.Input)
                };

                return connection.GetSqlResultToDs(sql, parms);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Only an open connection is closed, which covers a failure inside Open() itself.
                if (connection.ConnState == ConnectionState.Open)
                {
                    connection.Close();
                }
            }
        }
        #endregion

        #region PDA经销商自定义－编辑模具盘点单
        /// <summary>
        /// 根据输入的工号查找用户信息
        /// </summary>
        /// <param name="sUserInfo"></param>
        /// <param name="userCode"></param>
        /// <returns></returns>
        public static DataTable GetUserCodeOnMould(SUserInfo sUserInfo, string userCode)
        {
            // The passed SUserInfo plays no part in the query. The lookup depends only on the user
            // code.
            var connection = ClsDbFactory.CreateDBConnection(DataBaseType.Oracle, DataManager.ConnectionString);

            try
            {
                connection.Open();

                // The user code must match exactly, and the query does not filter by account or
                // valueflag. An unknown code gives a table with no rows.
                string selectSql = "SELECT g.userid, g.usercode"
                                 + "  FROM tp_mst_user g"
                                 + " WHERE g.usercode = :usercode";

                var selectParms = new OracleParameter[] {
                    new OracleParameter (":usercode", OracleDbType.NVarchar2, userCode, ParameterDirection.Input)
                };

                //返回数据
                return connection.GetSqlResultToDt(selectSql, selectParms);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (connection.ConnState == ConnectionState.Open)
                {
                    connection.Close();
                }
            }
        }

        /// <summary>
        /// 根据模具条码获取模具详细信息
        /// </summary>
        /// <param name="sUserInfo"></param>
        /// <param name="mouldbarcode"></param>
        /// <returns></returns>
        public static DataTable GetMouldEditInfo(SUserInfo sUserInfo, string mouldbarcode)
        {
            var connection = ClsDbFactory.CreateDBConnection(DataBaseType.Oracle, DataManager.ConnectionString);

            try
            {
                connection.Open();

                // Every lookup is a LEFT JOIN, so a mould with no matching dictionary, supplier or
                // status row still comes back, just with null names. The barcode must match
                // exactly.
                string sql = @"SELECT m.mouldid
      ,m.mouldbarcode
      ,m.mouldtype
      ,dd.dictionaryvalue mouldtypeName
      ,m.materialsupplier
      ,mms.suppliername
      ,ms.mouldstatusname
      ,m.productiondate
      ,m.goodsid
      ,m.goodscode
      ,m.userid
      ,m.usercode
      ,m.weight
      ,m.cost
      ,m.standardgroutingnum
      ,m.remarks
  FROM tp_pc_mould m
  LEFT JOIN tp_mst_datadictionary dd
    ON dd.dictionaryid = m.mouldtype
  LEFT JOIN tp_mst_mouldmaterialsuppliers mms
    ON mms.supplierid = m.materialsupplier
  LEFT JOIN tp_sys_mouldstatus ms
    ON ms.mouldstatusid = m.mouldstatus
 WHERE m.mouldbarcode = :mouldbarcode";

                // The barcode is bound as Varchar2 here, while the user-code lookups use
                // NVarchar2.
                var parms = new OracleParameter[] {
                    new OracleParameter (":mouldbarcode", OracleDbType.Varchar2, mouldbarcode, ParameterDirection.Input)
                };

                return connection.GetSqlResultToDt(sql, parms);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (connection.ConnState == ConnectionState.Open)
                {
                    connection.Close();
                }
            }
        }
        #endregion

        #region 查询成型设备状态按钮权限
        /// <summary>
        /// 根据用户权限查询成型设备状态按钮
        /// </summary>
        /// <param name="sUserInfo"></param>
        /// <returns></returns>
        public static DataTable GetGMouldStatusRight(SUserInfo sUserInfo)
        {
            var connection = ClsDbFactory.CreateDBConnection(DataBaseType.Oracle, DataManager.ConnectionString);

            try
            {
                connection.Open();
                // Lists active button-type functions whose code starts with 0402. A button is
                // returned only when the user has a matching row in tp_mst_userright, either for
                // that exact function code or the '[ALL]' entry, which grants every such button.
                // Ordering by functionlevel sets the order the buttons appear in.
                string sql = @"SELECT f.functioncode, f.functionname
  FROM tp_sys_function f
 WHERE f.valueflag = '1'
   AND f.functionprogram = '1'
   AND f.functionflag = '0'
   AND f.functionbuttonflag = '1'
   AND f.functioncode LIKE '0402%'
   AND EXISTS (SELECT 1
          FROM tp_mst_userright ur
         WHERE (ur.functioncode = '[ALL]' OR
               f.functioncode = ur.functioncode)
           AND ur.userid = :userid)
 ORDER BY f.functionlevel";

                // The user ID is the only bound value, so the result depends on the logged-in user
                // and not on the account.
                var parms = new OracleParameter[] {
                    new OracleParameter (":userid", OracleDbType.Int32, sUserInfo.UserID, ParameterDirection.Input)
                };

                return connection.GetSqlResultToDt(sql, parms);

            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (connection.ConnState == ConnectionState.Open)
                {
                    connection.Close();
                }
            }
        }
        #endregion

        #region 查询成型线信息
        ///<summary>
        /// 查询成型线信息
        /// </summary>
        public static DataSet GetGroutingLineMould(SUserInfo sUserInfo, string groutingLineCode, int? groutingLineID)
        {
            var connection = ClsDbFactory.CreateDBConnection(DataBaseType.Oracle, DataManager.ConnectionString);

            try
            {
                connection.Open();
                // With a line ID given, the first branch is false because :lineID is not null, so
                // only the ID match counts and the code is ignored. With no ID, the line is found
                // by code. Only active lines with a status above 0 are returned. The inner join to
                // tp_sys_gmouldstatus drops lines whose status has no row there. The timestamp is
                // rendered as text with fractional seconds.
                string sql = @"SELECT gl.groutinglineid
      ,gl.groutinglinecode
      ,gl.gmouldstatus     GroutingLineStatus
      ,gs.gmouldstatusname GroutingLineStatusName
      ,to_char(gl.optimestamp, 'yyyy-mm-dd hh24:mi:ss.ff')      LineOPTimeStamp
  FROM tp_pc_groutingline gl
 INNER JOIN tp_sys_gmouldstatus gs
    ON gs.gmouldstatusid = gl.gmouldstatus
 WHERE gl.valueflag = '1'
   AND gl.gmouldstatus > 0
   AND ((:lineID IS NULL AND gl.groutinglinecode = :lineCode) OR
       gl.groutinglineid = :lineID)";

                // A null groutingLineID binds as NULL, which is what turns on the code-matching
                // branch in the WHERE clause.
                var parms = new OracleParameter[] {
                    new OracleParameter (":lineID", OracleDbType.Int32, groutingLineID, ParameterDirection.Input),
                    new OracleParameter (":lineCode", OracleDbType.Varchar2, groutingLineCode, ParameterDirection.Input)
                };

                var dtGroutingLine = connection.GetSqlResultToDt(sql, parms);

                // A line that is missing, inactive or has status 0 gives null instead of an empty
                // DataSet, so callers must test for null.
                if (dtGroutingLine == null || dtGroutingLine.Rows.Count == 0)
                { return null; }

                // When the line was found by code, its ID is read from the first row so the detail
                // query can always filter by ID. For example, a call with code only and no ID
                // takes the groutinglineid of the first matching row.
                if (!groutingLineID.HasValue)
                {
                    groutingLineID = Convert.ToInt32(dtGroutingLine.Rows[0]["groutinglineid"]);
                }

                // Returns the active mould positions on the line, ordered by position code. A
                // position links to a mould either through its non-null mouldid or through a
                // matching mould code. The inner joins to goods and status drop positions without
                // those rows. A null MouldOutputNo becomes 0. The remarks of the last mould record
                // come in through lastgmouldrecordid.
                sql = @"SELECT gld.groutinglinedetailid  GLineDetailID
      ,gld.groutinglineid
      ,gld.groutingmouldcode     GLineDetailCode
      ,gld.MouldID
      ,gld.MouldCode
      ,nvl(gld.MouldOutputNo,0) MouldOutputNo
      ,m.MouldBarcode
      ,gld.GMouldStatus
      ,gms.GMouldStatusName
      ,gld.goodsid
      ,g.goodscode
      ,g.GOODSSPECIFICATION
      ,gld.standardgroutingcount
      ,gld.groutingcount
      ,gld.beginuseddate
      ,gld.remarks               DetailRemarks
      ,gmr.remarks               RecordRemarks
      ,to_char(gld.optimestamp, 'yyyy-mm-dd hh24:mi:ss.ff') OPTimeStamp
  FROM tp_pc_groutinglinedetail gld
 INNER JOIN tp_mst_goods g
    ON g.goodsid = gld.goodsid
  LEFT JOIN tp_pc_mould m
    ON (gld.mouldid is not null and gld.mouldid = m.mouldid) or (gld.mouldcode = m.mouldcode)
 INNER JOIN tp_sys_gmouldstatus gms
    ON gms.gmouldstatusid = gld.gmouldstatus
  LEFT JOIN tp_pc_gmouldrecord gmr
    ON gmr.gmouldrecordid = gld.lastgmouldrecordid
 WHERE gld.valueflag = '1'
   AND gld.groutinglineid = :lineID
 ORDER BY gld.groutingmouldcode";

                // The parameter array is rebuilt because the second query binds only :lineID.
                parms = new OracleParameter[] {
                    new OracleParameter (":lineID", OracleDbType.Int32, groutingLineID, ParameterDirection.Input)
                };

                var dtGMould = connection.GetSqlResultToDt(sql, parms);

                // The table names set below are how callers tell the line header and its positions
                // apart inside the returned DataSet.
                var dsResult = new DataSet();

                dtGroutingLine.TableName = "GroutingLineInfo";
                dtGMould.TableName = "GMouldInfo";

                dsResult.Tables.Add(dtGroutingLine);
                dsResult.Tables.Add(dtGMould);

                return dsResult;

            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (connection.ConnState == ConnectionState.Open)
                {
                    connection.Close();
                }
            }
        }
        #endregion

        #region 查询泥坯管理操作界面初始化信息
        /// <summary>
        /// 查询泥坯管理操作界面初始化信息
        /// </summary>
        /// <param name="sUserInfo">用户实体</param>
        /// <param name="groutingMouldOperationType">泥坯管理操作类型</param>
        /// <returns>界面初始化信息</returns>
        public static DataTable GetGroutingMouldOperationInit(SUserInfo sUserInfo, int groutingMouldOperationType)
        {
            var connection = ClsDbFactory.CreateDBConnection(DataBaseType.Oracle, DataManager.ConnectionString);

            try
            {
                connection.Open();

                #region 成型机结算查询
                // Only operation type 6 has a query. For example, 6 returns the S_PC_001 setting
                // row for the user's account, and any other value such as 5 returns null.
                if (groutingMouldOperationType == 6)
                {
                    // Reads one system setting, scoped to the account, by a fixed setting code.
                    string sql = @"SELECT s.settingcode, s.settingvalue
  FROM tp_mst_systemsetting s
 WHERE s.accountid = :accountid
   AND s.settingcode = :settingcode";

                    var parms = new OracleParameter[] {
                        new OracleParameter (":accountid", OracleDbType.Int32, sUserInfo.AccountID, ParameterDirection.Input),
                        new OracleParameter (":settingcode", OracleDbType.Varchar2, "S_PC_001", ParameterDirection.Input)
                    };

                    return connection.GetSqlResultToDt(sql, parms);
                }
                #endregion

                //没有对应操作
                return null;

            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (connection.ConnState == ConnectionState.Open)
                {
                    connection.Close();
                }
            }
        }
        #endregion
        #region 泥坯结算

        /// <summary>
        /// 泥坯结算界面查询
        /// </summary>
        /// <param name="sUserInfo">登录用户信息</param>
        /// <param name="month">月份</param>
        /// <returns></returns>
        public static ServiceResultEntity GetGroutingSettlementInfo(SUserInfo sUserInfo, DateTime month)
        {
            IDBTransaction transaction = null;

            try
            {
                // A transaction object is used so the validation query and the stored procedure
                // run on one connection. Connect() opens it, and the finally block disconnects it
                // if it is still open.
                transaction = ClsDbFactory.CreateDBTransaction(DataBaseType.Oracle, DataManager.ConnectionString);
                transaction.Connect();

                // The worker checked is the logged-in user, identified by their own user code
                // within their account.
                string sql = "select u.userid, u.isgroutingworker from tp_mst_user u where u.AccountID = :AccountID and u.usercode = :usercode";

                OracleParameter[] parms = new OracleParameter[] {
                    new OracleParameter (":AccountID", OracleDbType.Int32, sUserInfo.AccountID, ParameterDirection.Input),
                    new OracleParameter (":usercode", OracleDbType.NVarchar2, sUserInfo.UserCode, ParameterDirection.Input)
                };

                DataTable dt = transaction.GetSqlResultToDt(sql, parms);

                // No matching user returns a Failed result with a message instead of throwing.
                // This early return happens before Commit, and the finally block still
                // disconnects.
                if (dt == null || dt.Rows.Count == 0)
                {
                    return new ServiceResultEntity() { Status = ServiceResultStatus.Failed, Message = "系统中不存在此成型工号" };
                }

                // Appending an empty string turns a DBNull or numeric flag into text, so anything
                // other than "1", including null, fails this check.
                if ("1" != dt.Rows[0]["isgroutingworker"] + "")
                {
                    return new ServiceResultEntity() { Status = ServiceResultStatus.Failed, Message = "此工号不是成型工号" };
                }

                // The procedure gets a half-open month range. For the first day of a month M,
                // in_MonthBegin is M and in_NextMonth is the first day of the month after, so
                // month.AddMonths(1) is the exclusive end. A month value that is not the first day
                // shifts the whole window by the same amount. The single ref cursor output fills
                // the first table of the returned DataSet.
                OracleParameter[] newParms = new OracleParameter[] {
                    new OracleParameter ("in_AccountID", OracleDbType.Int32, sUserInfo.AccountID, ParameterDirection.Input),
                    new OracleParameter ("in_UserCode", OracleDbType.NVarchar2, sUserInfo.UserCode, ParameterDirection.Input),
                    new OracleParameter ("in_MonthBegin",  OracleDbType.Date,month, ParameterDirection.Input),
                    new OracleParameter ("in_NextMonth",  OracleDbType.Date, month.AddMonths(1), ParameterDirection.Input),
                    new OracleParameter ("out_DataM",OracleDbType.RefCursor ,null,ParameterDirection.Output)
                };

                DataSet ds = transaction.ExecStoredProcedure("PRO_P2_GetGUserPInfoByMonth", newParms);
                ServiceResultEntity result = new ServiceResultEntity();
                // The first table is renamed DataM only when a DataSet came back. Otherwise Data
                // is set to null and Status is left at its default.
                if (ds != null)
                {
                    ds.Tables[0].TableName = "DataM";
                }
                // Commit runs after the procedure call and before the result is handed back.
                transaction.Commit();
                result.Data = ds;


                return result;

            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (transaction != null && transaction.ConnState == ConnectionState.Open)
                {
                    transaction.Disconnect();
                }
            }

        }

        /// <summary>
        /// 泥坯结算查询详细
        /// </summary>
        /// <param name="sUserInfo">登录用户</param>
        /// <param name="month">月份</param>
        /// <param name="goodsCode">商品代码</param>
        /// <param name="date">日期</param>
        /// <returns></returns>
        public static ServiceResultEntity GetGroutingSettlementDetail(SUserInfo sUserInfo, DateTime month, string goodsCode, DateTime? date)
        {
            IDBTransaction transaction = null;

            try
            {
                transaction = ClsDbFactory.CreateDBTransaction(DataBaseType.Oracle, DataManager.ConnectionString);
                transaction.Connect();

                // The same worker check as the monthly query, repeated inside this transaction.
                string sql = "select u.userid, u.isgroutingworker from tp_mst_user u where u.AccountID = :AccountID and u.usercode = :usercode";

                OracleParameter[] parms = new OracleParameter[] {
                    new OracleParameter (":AccountID", OracleDbType.Int32, sUserInfo.AccountID, ParameterDirection.Input),
                    new OracleParameter (":usercode", OracleDbType.NVarchar2, sUserInfo.UserCode, ParameterDirection.Input)
                };

                DataTable dt = transaction.GetSqlResultToDt(sql, parms);

                if (dt == null || dt.Rows.Count == 0)
                {
                    return new ServiceResultEntity() { Status = ServiceResultStatus.Failed, Message = "系统中不存在此成型工号" };
                }

                if ("1" != dt.Rows[0]["isgroutingworker"] + "")
                {
                    return new ServiceResultEntity() { Status = ServiceResultStatus.Failed, Message = "此工号不是成型工号" };
                }


                // With date set, the window is one day: for day D, in_MonthBegin is D and
                // in_NextMonth is D plus one day, and month is ignored. With date null, the window
                // is the whole month from month to month.AddMonths(1). The goods code narrows the
                // detail, and four ref cursors return four tables.
                OracleParameter[] newParms = new OracleParameter[] {
                    new OracleParameter ("in_AccountID",      OracleDbType.Int32,    sUserInfo.AccountID,  ParameterDirection.Input),
                    new OracleParameter ("in_UserCode",       OracleDbType.NVarchar2, sUserInfo.UserCode, ParameterDirection.Input),
                    new OracleParameter ("in_GoodsCode",       OracleDbType.NVarchar2, goodsCode, ParameterDirection.Input),
                    new OracleParameter ("in_MonthBegin",  OracleDbType.Date,(date.HasValue?date.Value:month), ParameterDirection.Input),
                    new OracleParameter ("in_NextMonth",  OracleDbType.Date, (date.HasValue?date.Value.AddDays(1):month.AddMonths(1)), ParameterDirection.Input),
                    new OracleParameter ("out_DataCC",OracleDbType.RefCursor ,null,ParameterDirection.Output),
                    new OracleParameter ("out_DataNS",OracleDbType.RefCursor ,null,ParameterDirection.Output),
                    new OracleParameter ("out_DataSC",OracleDbType.RefCursor ,null,ParameterDirection.Output),
                    new OracleParameter ("out_DataRC",OracleDbType.RefCursor ,null,ParameterDirection.Output)
                };

                DataSet ds = transaction.ExecStoredProcedure("PRO_P2_GetGUserPInfoByDetail", newParms);
                ServiceResultEntity result = new ServiceResultEntity();
                if (ds != null)
                {
                    // The tables are renamed in the order the output cursors are declared above,
                    // so adding or reordering a cursor means changing these indexes to match.
                    ds.Tables[0].TableName = "DataCC";
                    ds.Tables[1].TableName = "DataNS";
                    ds.Tables[2].TableName = "DataSC";
                    ds.Tables[3].TableName = "DataRC";
                }
                transaction.Commit();
                result.Data = ds;


                return result;

            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Early returns, exceptions and a successful commit all end here, and the
                // connection is dropped only if it is still open.
                if (transaction != null && transaction.ConnState == ConnectionState.Open)
                {
                    transaction.Disconnect();
                }
            }
        }
     
        #endregion
    }
}

/*
 * Records barcode defects and answers barcode and grouting-line lookups against an Oracle database
 * through the shared data-access wrappers. AddDefect is the only method here that writes. It runs
 * inside a transaction the caller passes in and reports failure as a message string instead of an
 * exception, so committing or rolling back stays with the caller. The lookup methods each open
 * their own connection or transaction, run one or two parameterized queries, and pack the rows
 * with a status and message into a ServiceResultEntity. They release the connection in a finally
 * block and rethrow any exception. AddServiceResultEntity merges one result's tables and status
 * into another.
 */
using System;
using System.Data;
using System.Linq;
using Brisalin.IBOSS.PRD.Basics.DataAccess;
using Brisalin.IBOSS.PRD.Basics.BaseResources;
using Brisalin.IBOSS.PRD.WCF.DataModels;
using Brisalin.IBOSS.PRD.Service.DataModels;
using Oracle.DataAccess.Client;


namespace Brisalin.IBOSS.PRD.Service.PDAModuleLogic
{
    public partial class PDAModuleLogic
    {
        #region 添加条码缺陷

        /// <summary>
        /// Inserts one defect row and its responsible-staff rows on the caller's transaction and
        /// returns null on success or a formatted save-failed message. It never commits or rolls
        /// back, so rows inserted before a failure stay pending until the caller decides what to do
        /// with the transaction.
        /// </summary>
        private static string AddDefect(IDBTransaction oracleTrConn, ProductionDefectEntity productionDefect, SUserInfo sUserInfo)
        {
            //直接从SEQ取出做为返回用
            string sql = "select SEQ_PM_Defect_DefectID.nextval from dual";
            // The new key comes from the sequence before any insert, so the same value can be
            // written to the defect row and to every responsible row below.
            string reParam = oracleTrConn.GetSqlResultToStr(sql, null);
            int productionDefectID = 0;
            // int.Parse throws if the sequence result is not an integer; an empty result returns
            // the failure message before anything is written.
            if (!String.IsNullOrEmpty(reParam)) productionDefectID = int.Parse(reParam);
            else return String.Format(Messages.MSG_CMN_W001, "条码", "保存"); //更新失败
            IDataParameter[] Parameters = null;
            int Result;
            //当ProductionDefectID不为空时为补录，为空时为首次录入
            if (productionDefect.ProductionDefectID != 0)
            {
                // Supplementary entry: copies the existing row named by :PRODUCTIONDEFECTID into a
                // new row under the new sequence key. Columns bound to parameters (production data
                // id, defect kind and position, defect procedure and user, jobs, fine, deduction
                // number, create and update user) take the entity's values, and VALUEFLAG is
                // forced to '1'. Every other column, such as barcode, line, procedure, goods,
                // remarks, account and create time, is copied unchanged. For example, source row
                // 105 with sequence value 230 yields row 230 with row 105's barcode and goods but
                // the entity's defect code.
                sql = @"INSERT INTO TP_PM_DEFECT
        (PRODUCTIONDEFECTID,
         PRODUCTIONDATAID,
         BARCODE,
         PRODUCTIONLINEID,
         PRODUCTIONLINECODE,
         PRODUCTIONLINENAME,
         PROCEDUREID,
         PROCEDURECODE,
         PROCEDURENAME,
         USERID,
         USERCODE,
         USERNAME,
         GOODSID,
         GOODSCODE,
         GOODSNAME,
         DEFECTID,
         DEFECTCODE,
         DEFECTNAME,
         DEFECTPOSITIONID,
         DEFECTPOSITIONCODE,
         DEFECTPOSITIONNAME,
         DEFECTPRODUCTIONDATAID,
         DEFECTPROCEDUREID,
         DEFECTPROCEDURECODE,
         DEFECTPROCEDURENAME,
         DEFECTUSERID,
         DEFECTUSERCODE,
         DEFECTUSERNAME,
         DEFECTJOBS,
         REMARKS,
         ACCOUNTID,
         VALUEFLAG,
         CREATETIME,
         CREATEUSERID,
         UPDATETIME,
         UPDATEUSERID,
         SCRAPRESPONFLAG,
         DEFECTFINE,
         MISSEDUSERID,
         MISSEDUSERCODE,
         MISSEDUSERNAME,
         SPECIALDEFECT,
         DEFECTDEDUCTIONNUM,
         CHECKTIME)
  SELECT :NEWPRODUCTIONDEFECTID,
         :PRODUCTIONDATAID,
         BARCODE,
         PRODUCTIONLINEID,
         PRODUCTIONLINECODE,
         PRODUCTIONLINENAME,
         PROCEDUREID,
         PROCEDURECODE,
         PROCEDURENAME,
         USERID,
         USERCODE,
         USERNAME,
         GOODSID,
         GOODSCODE,
         GOODSNAME,
         :DEFECTID,
         :DEFECTCODE,
         :DEFECTNAME,
         :DEFECTPOSITIONID,
         :DEFECTPOSITIONCODE,
         :DEFECTPOSITIONNAME,
         DEFECTPRODUCTIONDATAID,
         :DEFECTPROCEDUREID,
         :DEFECTPROCEDURECODE,
         :DEFECTPROCEDURENAME,
         :DEFECTUSERID,
         :DEFECTUSERCODE,
         :DEFECTUSERNAME,
         :DEFECTJOBS,
         REMARKS,
         ACCOUNTID,
         '1',
         CREATETIME,
         :CREATEUSERID,
         UPDATETIME,
         :UPDATEUSERID,
         SCRAPRESPONFLAG,
         :DEFECTFINE,
         MISSEDUSERID,
         MISSEDUSERCODE,
         MISSEDUSERNAME,
         SPECIALDEFECT,
         :DEFECTDEDUCTIONNUM,
         CHECKTIME
    FROM TP_PM_DEFECT
   WHERE PRODUCTIONDEFECTID = :PRODUCTIONDEFECTID";

                // This array follows the order in which the placeholders appear in the statement.
                // ODP.NET binds by position unless BindByName is set on the command, so reordering
                // either side would silently swap values.
                Parameters = new OracleParameter[]{
                    new OracleParameter(":NEWPRODUCTIONDEFECTID", OracleDbType.Int32, productionDefectID, ParameterDirection.Input),
                    new OracleParameter(":PRODUCTIONDATAID", OracleDbType.Int32, productionDefect.ProductionDataID, ParameterDirection.Input),
                    new OracleParameter(":DEFECTID", OracleDbType.Int32, productionDefect.DefectID, ParameterDirection.Input),
                    new OracleParameter(":DEFECTCODE", OracleDbType.Varchar2, productionDefect.DefectCode, ParameterDirection.Input),
                    new OracleParameter(":DEFECTNAME", OracleDbType.Varchar2, productionDefect.DefectName, ParameterDirection.Input),
                    new OracleParameter(":DEFECTPOSITIONID", OracleDbType.Int32, productionDefect.DefectPositionID, ParameterDirection.Input),
                    new OracleParameter(":DEFECTPOSITIONCODE", OracleDbType.Varchar2, productionDefect.DefectPositionCode, ParameterDirection.Input),
                    new OracleParameter(":DEFECTPOSITIONNAME", OracleDbType.Varchar2, productionDefect.DefectPositionName, ParameterDirection.Input),
                    
                    new OracleParameter(":DEFECTPROCEDUREID", OracleDbType.Int32, productionDefect.DefectProcedureID, ParameterDirection.Input),
                    new OracleParameter(":DEFECTPROCEDURECODE", OracleDbType.Varchar2, productionDefect.DefectProcedureCode, ParameterDirection.Input),
                    new OracleParameter(":DEFECTPROCEDURENAME", OracleDbType.Varchar2, productionDefect.DefectProcedureName, ParameterDirection.Input),
                    new OracleParameter(":DEFECTUSERID", OracleDbType.Int32, productionDefect.DefectUserID, ParameterDirection.Input),
                    new OracleParameter(":DEFECTUSERCODE", OracleDbType.Varchar2, productionDefect.DefectUserCode, ParameterDirection.Input),
                    new OracleParameter(":DEFECTUSERNAME", OracleDbType.Varchar2, productionDefect.DefectUserName, ParameterDirection.Input),
                    new OracleParameter(":DEFECTJOBS", OracleDbType.Int32, productionDefect.DefectJobs, ParameterDirection.Input),
                    new OracleParameter(":CREATEUSERID", OracleDbType.Int32, sUserInfo.UserID, ParameterDirection.Input),
                    new OracleParameter(":UPDATEUSERID", OracleDbType.Int32, sUserInfo.UserID, ParameterDirection.Input),
                    new OracleParameter(":DEFECTFINE", OracleDbType.Int32, productionDefect.DefectFine, ParameterDirection.Input),
                    new OracleParameter(":DefectDeductionNum", OracleDbType.Decimal, productionDefect.DefectDeductionNum== null?0: productionDefect.DefectDeductionNum, ParameterDirection.Input),
                    new OracleParameter(":PRODUCTIONDEFECTID", OracleDbType.Int32, productionDefect.ProductionDefectID, ParameterDirection.Input)
                };
            }
            else
            {
                // First-time entry: every column comes from the entity except account id and
                // create and update user, which come from the session user. A missing
                // SpecialDefect is stored as "0" and a missing deduction number as 0.
                sql = "insert into tp_pm_defect ( ProductionDefectID, productiondataid, barcode, productionlineid, productionlinecode, productionlinename, procedureid, procedurecode, procedurename, userid, usercode, username, goodsid, goodscode, goodsname, defectid, defectcode, defectname, defectpositionid, defectpositioncode, defectpositionname, scrapResponFlag, defectproductiondataid, defectprocedureid, defectprocedurecode, defectprocedurename, defectuserid, defectusercode, defectusername, defectjobs, remarks, accountid, createuserid, CREATETIME, defectfine, misseduserid, missedusercode, missedusername, updateuserid,SpecialDefect,DefectDeductionNum,CheckTime) values ( :ProductionDefectID, :productiondataid, :barcode, :productionlineid, :productionlinecode, :productionlinename, :procedureid, :procedurecode, :procedurename, :userid, :usercode, :username, :goodsid, :goodscode, :goodsname, :defectid, :defectcode, :defectname, :defectpositionid, :defectpositioncode, :defectpositionname, :scrapResponFlag, :defectproductiondataid, :defectprocedureid, :defectprocedurecode, :defectprocedurename, :defectuserid, :defectusercode, :defectusername, :defectjobs, :remarks, :accountid, :createuserid, :createtime, :defectfine, :misseduserid, :missedusercode, :missedusername, :updateuserid,:SpecialDefect,:DefectDeductionNum,:CheckTime)";

                Parameters = new OracleParameter[]{
                    new OracleParameter(":ProductionDefectID", productionDefectID),
                    new OracleParameter(":productiondataid", productionDefect.ProductionDataID),
                    new OracleParameter(":barcode", productionDefect.BarCode),
                    new OracleParameter(":productionlineid", productionDefect.ProductionLineID),
                    new OracleParameter(":productionlinecode", productionDefect.ProductionLineCode),
                    new OracleParameter(":productionlinename", productionDefect.ProductionLineName),
                    new OracleParameter(":procedureid", productionDefect.ProcedureID),
                    new OracleParameter(":procedurecode", productionDefect.ProcedureCode),
                    new OracleParameter(":procedurename", productionDefect.ProcedureName ),
                    new OracleParameter(":userid", productionDefect.UserID),
                    new OracleParameter(":usercode", productionDefect.UserCode),
                    new OracleParameter(":username", productionDefect.UserName),
                    new OracleParameter(":goodsid", productionDefect.GoodsID),
                    new OracleParameter(":goodscode", productionDefect.GoodsCode),
                    new OracleParameter(":goodsname", productionDefect.GoodsName),
                    new OracleParameter(":defectid", productionDefect.DefectID),
                    new OracleParameter(":defectcode", productionDefect.DefectCode),
                    new OracleParameter(":defectname", productionDefect.DefectName),
                    new OracleParameter(":defectpositionid", productionDefect.DefectPositionID),
                    new OracleParameter(":defectpositioncode", productionDefect.DefectPositionCode),
                    new OracleParameter(":defectpositionname", productionDefect.DefectPositionName),
                    new OracleParameter(":scrapResponFlag", productionDefect.ScrapResponFlag),
                    new OracleParameter(":defectproductiondataid", productionDefect.DefectProductionDataID),
                    new OracleParameter(":defectprocedureid", productionDefect.DefectProcedureID),
                    new OracleParameter(":defectprocedurecode", productionDefect.DefectProcedureCode),
                    new OracleParameter(":defectprocedurename", productionDefect.DefectProcedureName),
                    new OracleParameter(":defectuserid", productionDefect.DefectUserID),
                    new OracleParameter(":defectusercode", productionDefect.DefectUserCode),
                    new OracleParameter(":defectusername", productionDefect.DefectUserName),
                    new OracleParameter(":defectjobs", productionDefect.DefectJobs),
                    new OracleParameter(":remarks", productionDefect.Remarks),
                    new OracleParameter(":accountid", sUserInfo.AccountID),
                    new OracleParameter(":createuserid", sUserInfo.UserID),
                    new OracleParameter(":createtime", productionDefect.CreateTime),
                    new OracleParameter(":defectfine", productionDefect.DefectFine),
                    new OracleParameter(":misseduserid", productionDefect.MissedUserID),
                    new OracleParameter(":missedusercode", productionDefect.MissedUserCode),
                    new OracleParameter(":missedusername", productionDefect.MissedUserName),
                    new OracleParameter(":updateuserid", sUserInfo.UserID),
                    new OracleParameter(":SpecialDefect", productionDefect.SpecialDefect == null?"0":productionDefect.SpecialDefect),
                    new OracleParameter(":DefectDeductionNum", productionDefect.DefectDeductionNum== null?0:productionDefect.DefectDeductionNum),
                    new OracleParameter(":CheckTime", productionDefect.CheckTime)
                };
            }

            // A result below 1 means nothing was inserted. In the copy branch, that happens when
            // no row has the given source id.
            Result = oracleTrConn.ExecuteNonQuery(sql, Parameters);

            if (Result < 1)
            {
                return String.Format(Messages.MSG_CMN_W001, "条码", "保存"); //更新失败
            }

            //插入一笔缺陷担当明细
            if (productionDefect.DefectResponsibles != null)
            {
                // Each responsible person gets one row keyed by the new sequence id, even in the
                // copy branch, so responsibles are never inherited from the source defect. A null
                // list skips this step, and an empty list inserts nothing.
                foreach (DefectResponsibleEntity dr in productionDefect.DefectResponsibles)
                {
                    // Account and create and update user come from the session, not from the
                    // responsible entry.
                    sql = "insert into tp_pm_defectresponsible (productiondefectid, staffid, userid, usercode, Ujobsid, SJobsID, staffstatus, accountid, createuserid, updateuserid) values (:productiondefectid, :staffid, :userid, :usercode, :ujobsid, :sjobsid, :staffstatus, :accountid, :createuserid, :updateuserid)";

                    Parameters = new OracleParameter[]{
                    new OracleParameter(":productiondefectid", OracleDbType.Int32, productionDefectID, ParameterDirection.Input),
                    new OracleParameter(":staffid", OracleDbType.Int32, dr.StaffID, ParameterDirection.Input),
                    new OracleParameter(":userid", OracleDbType.Int32, dr.UserID, ParameterDirection.Input),
                    new OracleParameter(":usercode", OracleDbType.Varchar2, dr.UserCode, ParameterDirection.Input),
                    new OracleParameter(":ujobsid", OracleDbType.Int32, dr.UJobsID, ParameterDirection.Input),
                    new OracleParameter(":sjobsid", OracleDbType.Int32, dr.SJobsID, ParameterDirection.Input),
                    new OracleParameter(":staffstatus", OracleDbType.Int32, dr.StaffStatus, ParameterDirection.Input),
                    new OracleParameter(":accountid", OracleDbType.Int32, sUserInfo.AccountID, ParameterDirection.Input),
                    new OracleParameter(":createuserid", OracleDbType.Int32, sUserInfo.UserID, ParameterDirection.Input),
                    new OracleParameter(":updateuserid", OracleDbType.Int32, sUserInfo.UserID, ParameterDirection.Input)
                };

                    Result = oracleTrConn.ExecuteNonQuery(sql, Parameters);

                    if (Result < 1)
                    {
                        // Returning here leaves the defect row and any earlier responsible rows
                        // inserted in the open transaction.
                        return String.Format(Messages.MSG_CMN_W001, "条码", "保存"); //更新失败
                    }
                }
            }
            // Null is the success signal for callers of this method.
            return null;
        }

        #endregion

        #region 使用barCode获取该条码对应的作业工序及调整作业人员作业方式
        /// <summary>
        /// 使用barCode获取该条码对应的作业工序及调整作业人员作业方式
        /// </summary>
        /// <param name="barcode"></param>
        /// <param name="defectid"></param>
        /// <param name="accountid"></param>
        /// <returns></returns>
        public static ServiceResultEntity GetDutyProcedureByBarCodeForTamper(string barcode, int defectid, int accountid)
        {
            // A private connection for this call only; the finally block closes it whether the
            // queries succeed or throw.
            IDBConnection Conn = ClsDbFactory.CreateDBConnection(DataBaseType.Oracle, DataManager.ConnectionString);
            try
            {
                Conn.Open();
                ServiceResultEntity result = new ServiceResultEntity();
                DataSet dataSet = new DataSet();

                //<tp_pm_productiondatain>表为条码过站信息表
                //这个表的信息记录条码 进入每一个工序的信息和状态，当条码没有完成在制状态(EventFlag='1') 还在车间途中，每经过一个工序会有记录
                //当条码完成最后一站工序以后(EventFlag='2')就算出站了
                //通过条码，人员找到条码对应的每一个工序 最后生产的人员，生产时间等。


                string sqlCommand = @"select pdin.ProductionDataID
      ,pdin.ProcedureID      as DutyProcedureID
      ,pdin.ProcedureCode    as DutyProcedureCode
      ,pdin.ProcedureName    as DutyProcedureName
      ,pdin.NodeType
      ,pdin.ModelType
      ,pdin.classessettingid
      ,pdin.userid
      ,pdin.usercode
      ,pdin.username
  from TP_PM_ProductionDataIn pdin
 where pdin.productiondataid in
       (select max(pdi.productiondataid) pdid
          from TP_PM_ProductionDataIn pdi
         where pdi.valueflag = '1'
           and pdi.accountid = :accountid
           and pdi.Barcode = :Barcode
           and exists
         (select 1
                  from TP_PC_DefectProcedureJobs dpJobs
                 where dpJobs.DefectID = :DefectID
                   and pdi.ProcedureID = dpJobs.ProcedureID)
         group by pdi.ProcedureID)
 order by pdin.ProductionDataID";
                IDataParameter[] Parameters = {
                                                  new OracleParameter(":accountid", OracleDbType.Int32, accountid, ParameterDirection.Input),
                                                  new OracleParameter(":Barcode", OracleDbType.Varchar2, barcode, ParameterDirection.Input),
                                                  new OracleParameter(":DefectID", OracleDbType.Int32, defectid, ParameterDirection.Input)
                                              };
                // For each procedure that the defect is linked to in TP_PC_DefectProcedureJobs,
                // the query keeps only the barcode's latest valid pass record, the highest
                // ProductionDataID for that procedure within the account. For example, if the
                // barcode passed procedure 7 as records 100 and 140 and procedure 9 as record 120,
                // and the defect is linked to both, the rows returned are 120 and 140 in that
                // order.
                DataSet ds = Conn.GetSqlResultToDs(sqlCommand, Parameters);
                // The table is renamed so callers can find it by name in the returned DataSet.
                ds.Tables[0].TableName = "TProcedure";

                sqlCommand = "select procedureid,jobsid from TP_PC_DefectProcedureJobs where TP_PC_DefectProcedureJobs.Defectid=:Defectid";
                Parameters = new OracleParameter[] {
                    new OracleParameter(":Defectid", defectid)
                };
                // The second table lists every procedure-and-job pair configured for the defect,
                // so callers can match jobs to the procedures returned above.
                DataSet dsdj = Conn.GetSqlResultToDs(sqlCommand, Parameters);
                dsdj.Tables[0].TableName = "TP_PC_DefectProcedureJobs";
                if (!dataSet.Tables.Contains("TProcedure"))
                {
                    // Copy is required because a DataTable that already belongs to one DataSet
                    // cannot be added to another; ADO.NET throws in that case.
                    dataSet.Tables.Add(ds.Tables[0].Copy());
                }
                if (!dataSet.Tables.Contains("TP_PC_DefectProcedureJobs"))
                {
                    dataSet.Tables.Add(dsdj.Tables[0].Copy());
                }
                result.Status = Constant.ServiceResultStatus.Success;
                // The procedure list may be empty and the status is still Success, so callers must
                // check row counts themselves.
                result.Data = dataSet;
                return result;
            }

            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                if (Conn.ConnState == ConnectionState.Open)
                {
                    Conn.Close();
                }
            }
        }
        #endregion

        #region 根据条码获取物料
        /// <summary>
        /// Resolves a scanned code to its grouting detail, finished barcode, logo, model and water
        /// label. The rows go into result.Result rather than result.Data, with error status and
        /// OtherStatus -11 when nothing is found.
        /// </summary>
        public static ServiceResultEntity GetGoodsByBarCode(string barcode, SUserInfo sUserInfo)
        {

            IDBConnection oracleConn = ClsDbFactory.CreateDBConnection(DataBaseType.Oracle, DataManager.ConnectionString);
            try
            {
                oracleConn.Open();

                ServiceResultEntity result = new ServiceResultEntity();
                string barCode = null;
                //获取条码信息
                string sql = "select FUN_CMN_GetBarCode(:barcode, null, :accountid) From DUAL";

                IDataParameter[] parameters ={
                                               new OracleParameter(":barcode", OracleDbType.Varchar2, barcode, ParameterDirection.Input),
						                        new OracleParameter(":accountid", OracleDbType.Int32, sUserInfo.AccountID, ParameterDirection.Input)
                                           };

                // The code is first passed through the database function FUN_CMN_GetBarCode, and
                // its return value, not the scanned text, is used as the barcode in the next
                // query.
                DataTable dataTable = oracleConn.GetSqlResultToDt(sql, parameters);
                if (dataTable != null && dataTable.Rows.Count > 0)
                {
                    barCode = dataTable.Rows[0][0].ToString();
                }
                else
                {
                    result.Status = Constant.ServiceResultStatus.Error;
                    result.OtherStatus = -11;
                    // The message shows the code as scanned, not the value returned by the
                    // function.
                    result.Message = "条码【"+barcode+"】,不符合条件。";
                    
                    return result;
                }

                // The finished barcode prefers the detail's outer label code. Without one, it is
                // built by joining the material code, the account's work code, the logo tag code
                // and the only-code; for example, "M1", "W", "T" and "0001" give "M1WT0001". The
                // water label prefers the goods-and-logo specific entry and falls back to the
                // goods' own label. Because of the inner joins, a detail row whose logo or goods
                // record is missing produces no row and ends as an error.
                sql = @"SELECT GD.BARCODE,
       nvl(GD.outlabelcode, (GOODS.MATERIALCODE || (select a.workcode from tp_mst_account a where a.accountid = gd.accountid) || L.TAGCODE || GD.ONLYCODE)) AS FINISHEDBARCODE,
       L.LOGONAME || '[' || L.LOGOCODE || ']' AS LOGONAME,
       GD.GOODSCODE,
       GOODS.GOODSMODEL,
       nvl((select gls.WATERLABELCODE
              from TP_MST_GOODSLOGOSAP gls
             where gls.goodsid = GD.goodsid
               and gls.logoid = GD.LOGOID)
           ,GOODS.WATERLABELCODE) WATERLABELCODE
  FROM TP_PM_GROUTINGDAILYDETAIL GD
 INNER JOIN TP_MST_LOGO L
    ON GD.LOGOID = L.LOGOID
 INNER JOIN TP_MST_GOODS GOODS
    ON GD.GOODSID = GOODS.GOODSID
 WHERE GD.VALUEFLAG = '1'
   AND GD.BARCODE = :BARCODE";


                parameters = new OracleParameter[] {
                                                                              new OracleParameter(":BARCODE", OracleDbType.NVarchar2, barCode, ParameterDirection.Input)
                                                                         };
                // Only valid detail rows (VALUEFLAG '1') match, so an invalidated barcode takes
                // the same -11 path as an unknown one.
                dataTable = oracleConn.GetSqlResultToDt(sql, parameters);
                if (dataTable != null && dataTable.Rows.Count > 0)
                {
                    result.Status = Constant.ServiceResultStatus.Success;
                    result.Result = dataTable;
                }
                else
                {
                    result.Status = Constant.ServiceResultStatus.Error;
                    result.OtherStatus = -11;
                    result.Message = "条码【" + barcode + "】,不符合条件。";
                    
                }
               
                return result;
            }

            catch (Exception e)
            {
                throw e;

            }
            finally
            {
                if (oracleConn.ConnState == ConnectionState.Open)
                {
                    oracleConn.Close();
                }
            }
        }
        #endregion

        /// <summary>
        /// 对两个ServiceResultEntity里面的表和操作状态进行组合
        /// </summary>
        /// <param name="sre"></param>
        /// <param name="addSre"></param>
        public static void AddServiceResultEntity(ServiceResultEntity sre, ServiceResultEntity addSre)
        {
            // Both results must already have a non-null Data set. Adding a table whose name
            // already exists in sre's set throws, so callers must keep table names distinct.
            for (int i = 0; i < addSre.Data.Tables.Count; i++)
                sre.Data.Tables.Add(addSre.Data.Tables[i].Copy());
            // Status and message are overwritten rather than combined, so the last merged result
            // decides the outcome.
            sre.Status = addSre.Status;
            sre.Message = addSre.Message;
        }
        #region 根据成型线编号获取员工编号

        /// <summary>
        /// Checks that the session user's code is among the users assigned to the given grouting
        /// line. It returns the line's own user row as table GroutingLine and, when the line
        /// exists, the assigned users as table GroutingLineUser. Status Other with a message covers
        /// both an unknown line and a user who is not assigned; both tables stay in Data in either
        /// case.
        /// </summary>
        public static ServiceResultEntity GetGroutingLineUserCode(string groutingLineCode, SUserInfo sUser)
        {
            ServiceResultEntity result = new ServiceResultEntity();
            result.Data = new DataSet();
            result.Status = Constant.ServiceResultStatus.Success;
            // A transaction object is used only for its connection here; nothing is written and
            // the finally block disconnects it.
            IDBTransaction trans = ClsDbFactory.CreateDBTransaction(DataBaseType.Oracle, DataManager.ConnectionString);
            string sql = "";

            try
            {
                trans.Connect();
                sql = @"
                    SELECT
	                    l.GROUTINGLINECODE, -- AS 成型线编码,
                        c.USERCODE -- AS 用户编码
                    FROM
	                    TP_PC_GROUTINGLINE l 
                        LEFT JOIN TP_MST_USER c ON l.USERID = c.USERID 
                    WHERE
	                    l.VALUEFLAG = '1'
                        AND l.ACCOUNTID = :accountid
	                    AND l.GROUTINGLINECODE = :groutingLineCode
                    ";
                IDataParameter[] parameters = new OracleParameter[] {
                    new OracleParameter(":accountid", sUser.AccountID),
                    new OracleParameter(":groutingLineCode", OracleDbType.Varchar2, groutingLineCode, ParameterDirection.Input)
                };
                // The left join keeps a valid line even when it has no user of its own, in which
                // case USERCODE is null in that row.
                DataTable dt = trans.GetSqlResultToDt(sql, parameters);
                dt.TableName = "GroutingLine";
                result.Data.Tables.Add(dt);
                // Zero rows means no valid line with that code exists in the account, and the
                // assignment check below is skipped.
                if (dt.Rows.Count == 0)
                {
                    result.Status = Constant.ServiceResultStatus.Other;
                    result.Message = "没有查询结果！";
                }
                else
                {
                    result.Status = Constant.ServiceResultStatus.Success;
                    result.Message = "操作成功！";
                }

                if (result.Status == Constant.ServiceResultStatus.Success)
                {
                    sql = @"
                        SELECT
	                        l.GROUTINGLINECODE, -- AS 成型线编码,
                            c.USERCODE -- AS 用户编码
                        FROM
	                        TP_PC_GROUTINGLINE l
	                        INNER JOIN TP_PC_GROUTINGUSER u ON l.GROUTINGLINEID = u.GROUTINGLINEID 
                            LEFT JOIN TP_MST_USER c ON u.USERID = c.USERID 
                        WHERE
	                        l.VALUEFLAG = '1' 
                            AND l.ACCOUNTID = :accountid
                            AND l.GROUTINGLINECODE = :groutingLineCode
                    ";
                    parameters = new OracleParameter[] {
                        new OracleParameter(":accountid", sUser.AccountID),
                        new OracleParameter(":groutingLineCode", OracleDbType.Varchar2, groutingLineCode, ParameterDirection.Input)
                    };
                    // Users come through TP_PC_GROUTINGUSER, so a line can have several; this is
                    // the list the session user is checked against.
                    DataTable dtUser = trans.GetSqlResultToDt(sql, parameters);
                    dtUser.TableName = "GroutingLineUser";
                    result.Data.Tables.Add(dtUser);

                    bool isExist = false;
                    for (int i = 0; i < dtUser.Rows.Count; i++)
                    {
                        // The comparison is an exact string match on user code; a null USERCODE
                        // becomes an empty string and only matches an empty session code.
                        if (dtUser.Rows[i]["USERCODE"].ToString() == sUser.UserCode)
                            isExist = true;
                    }

                    // For example, if the line lists users A01 and A02 and the session user is
                    // A03, the status becomes Other even though both tables were returned.
                    if (dtUser.Rows.Count == 0 || !isExist)
                    {
                        result.Status = Constant.ServiceResultStatus.Other;
                        result.Message = "成型线不包含当前生产工号！";
                    }
                    else
                    {
                        result.Status = Constant.ServiceResultStatus.Success;
                        result.Message = "操作成功！";
                    }
                }

            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                // Runs on success and on exception, so the connection is released before the
                // result is returned or the error propagates.
                trans.Disconnect();
            }

            return result;
        }
        #endregion

    }
}

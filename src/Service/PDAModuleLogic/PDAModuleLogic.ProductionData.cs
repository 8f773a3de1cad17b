/*
 * Provides static Oracle queries that back the handheld (PDA) production screens: data dictionary
 * lookup, production record and defect detail retrieval, defect image streaming, duty staff
 * lookup, a scrap eligibility check and in-production or finished product lookup. Every method
 * except BindDefectImage builds its own connection from DataManager.ConnectionString, opens it,
 * runs parameterized SQL and closes it in a finally block if it is still open. Nothing is held
 * between calls, so the methods can be called in any order. Failures are caught and rethrown to
 * the caller, and the connection is closed on the way out.
 */
namespace Brisalin.IBOSS.PRD.Service.PDAModuleLogic
{
    using System;
    using System.Data;
    using System.IO;
    using System.Text;
    using Brisalin.IBOSS.PRD.Basics.BaseResources;
    using Brisalin.IBOSS.PRD.Basics.DataAccess;
    using Brisalin.IBOSS.PRD.Service.DataModels;
    using Brisalin.IBOSS.PRD.WCF.DataModels.PMModule;
    using Oracle.DataAccess.Client;

    /// <summary>
    /// The PDAModuleLogic.
    /// </summary>
    public partial class PDAModuleLogic
    {
        /// <summary>
        /// The GetDictionaryData.
        /// </summary>
        /// <param name="Pvalue">状态设置1为查询所有，0为查询有效数据</param>
        /// <param name="dictionaryType">数据字典类型.</param>
        /// <param name="sUserInfo">The userInfo.</param>
        /// <returns>A DataSet of dictionary data</returns>
        public static DataSet GetDictionaryData(byte Pvalue, string dictionaryType, SUserInfo sUserInfo)
        {
            // The connection is created before the query text is chosen but is only opened once
            // sql and param are set.
            IDBConnection connection = ClsDbFactory.CreateDBConnection(DataBaseType.ORACLE, DataManager.ConnectionString);
            try
            {
                // Pvalue values other than 1 and 0 leave sql empty and param null, and the query
                // still runs with them.
                string sql = string.Empty;
                OracleParameter[] param = null;
                //状态设置1为查询所有，0为查询有效数据
                if (Pvalue == 1)
                {
                    // With Pvalue 1 there is no ValueFlag filter, so inactive entries of this
                    // dictionary type for the user's account are returned too.
                    sql = @"Select DictionaryID,DictionaryType,DictionaryValue,DisplayNo,
                             Remarks,AccountID,ValueFlag,CreateTime,CreateUserID,UpdateTime,UpdateUserID,
                             OPTimeStamp from TP_MST_DataDictionary where DictionaryType = :DictionaryType and AccountID = :AccountID";
                    param = new OracleParameter[] { new OracleParameter(":AccountID", sUserInfo.AccountID), 
                                                     new OracleParameter(":DictionaryType", dictionaryType)
                                                   };
                }
                else if (Pvalue == 0)
                {
                    // With Pvalue 0 the extra valueflag = '1' condition keeps only active entries.
                    sql = @"Select DictionaryID,DictionaryType,DictionaryValue,DisplayNo,
                             Remarks,AccountID,ValueFlag,CreateTime,CreateUserID,UpdateTime,UpdateUserID,
                             OPTimeStamp from TP_MST_DataDictionary where valueflag = :valueflag and DictionaryType = :DictionaryType and AccountID = :AccountID";

                    param = new OracleParameter[] { new OracleParameter(":valueflag", "1"), 
                                                     new OracleParameter(":AccountID", sUserInfo.AccountID), 
                                                     new OracleParameter(":DictionaryType", dictionaryType)
                                                   };
                }
                // On success the connection is closed here, and the finally block then sees it is
                // no longer open and skips a second Close.
                connection.Open();
                DataSet ds = connection.GetSqlResultToDs(sql, param);
                connection.Close();
                return ds;
            }
            catch (Exception ex)
            {
                // Closing in the catch as well as in finally is harmless, because both check
                // ConnState before closing.
                if (connection.ConnState == ConnectionState.Open)
                {
                    connection.Close();
                }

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
        /// The GetProductionData.
        /// </summary> 
        /// <param name="searchEntity">The search entity</param>
        /// <returns>A DataTable of ProductionData</returns>
        public static DataTable GetProductionData(SearchProductionDataEntity searchEntity, SUserInfo user)
        {
            IDBConnection connection = ClsDbFactory.CreateDBConnection(DataBaseType.ORACLE, DataManager.ConnectionString);
            // Returns only the ProductionDataID column for one procedure and barcode, newest
            // first, because ids are sorted descending. "1=1" lets every real condition start with
            // "and".
            string sql = @"SELECT TP_PM_ProductionDataIn.ProductionDataID  " +
                                  " FROM TP_PM_ProductionDataIn where 1=1 " +
                                  "and ProcedureID=:ProcedureID and barcode=:BarCode" +
                                  "  order by TP_PM_ProductionDataIn.ProductionDataid desc";
            // BarCode is bound explicitly as NVarchar2, while the Oracle type of ProcedureID is
            // inferred from the value.
            OracleParameter[] param = new OracleParameter[]
            {
                new OracleParameter(":ProcedureID", searchEntity.ProcedureID),
                new OracleParameter(":BarCode", OracleDbType.NVarchar2, searchEntity.BarCode, ParameterDirection.Input),
            };
            try
            {
                connection.Open();
                DataSet data = connection.GetSqlResultToDs(sql, param);
                // Null is returned only when no table comes back. A barcode with no rows yields an
                // empty table, not null.
                if (data != null && data.Tables.Count > 0)
                {
                    return data.Tables[0];
                }
                else
                {
                    return null;
                }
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
        /// The GetProductionDataByID.
        /// </summary> 
        /// <param name="productionDataID">The productionDataID</param>
        /// <returns>A DataSet of ProductionData</returns>
        public static DataSet GetProductionDataByID(int productionDataID)
        {
            // Runs five queries on one open connection, each keyed by the same production record
            // id, and gathers the results into one DataSet.
            IDBConnection connection = ClsDbFactory.CreateDBConnection(DataBaseType.ORACLE, DataManager.ConnectionString);
            try
            {
                connection.Open();
                DataSet returnData = new DataSet();
                // Header row of the production record. The left join to TP_MST_Logo keeps the
                // record when it has no logo, with the logo columns then null. The aliases fix the
                // column names the caller reads.
                string productionDataSql = @"select 
                                    TP_PM_ProductionDataIn.Barcode as BarCode,
                                    TP_PM_ProductionDataIn.Goodsid as GoodsID,
                                    TP_PM_ProductionDataIn.Goodscode as GoodsCode,
                                    TP_PM_ProductionDataIn.Goodsname as GoodsName,
                                    TP_PM_ProductionDataIn.GoodsLevelID as DefectFlagID,
                                    TP_PM_ProductionDataIn.Reworkprocedureid as ReworkProcedureID,
                                    TP_PM_ProductionDataIn.Remarks as Remarks,
                                    TP_PM_ProductionDataIn.Userid as UserID,
                                    TP_PM_ProductionDataIn.UserCode as UserCode,
                                    TP_PM_ProductionDataIn.UserName as UserName,
                                    TP_PM_ProductionDataIn.Goodsleveltypeid as GoodsLevelTypeID,
                                    TP_PM_ProductionDataIn.SpecialRepairflag,
                                    TP_PM_ProductionDataIn.IsReFire,
                                    TP_PM_ProductionDataIn.KilnCode,
                                    TP_PM_ProductionDataIn.KilnCarCode,
                                    TP_PM_ProductionDataIn.GroutingUserCode,
                                    TP_PM_ProductionDataIn.GroutingMouldCode as MouldCode,
                                    TP_PM_ProductionDataIn.GroutingNum,
                                    TP_PM_ProductionDataIn.GroutingDate,
                                    TP_PM_ProductionDataIn.IsPublicBody,
                                    TP_MST_Logo.logoid,
                                    TP_MST_Logo.logocode,
                                    TP_MST_Logo.logoname,
                                    TP_PM_ProductionDataIn.CreateTime,
                                    TP_PM_ProductionDataIn.CheckTime
                                    from TP_PM_ProductionDataIn
                                    left join TP_MST_Logo
                                    on TP_PM_ProductionDataIn.logoid=TP_MST_Logo.logoid
                                    where 
                                    TP_PM_ProductionDataIn.Productiondataid=:ProductionDataID
                                    ";
                // One row per defect on the record. nvl turns a missing MissedUserID into -1 and a
                // missing DefectProductionDataID into 0, so callers get numbers instead of nulls.
                // Jobs and defect-fine lookups are left joins, so unmatched codes leave their text
                // columns null.
                string defectDataSql = @"
                                    select 
                                    TP_PM_Defect.ProductionDefectID as ProductionDefectID,
                                    TP_PM_Defect.Barcode as BarCode,
                                    TP_PM_Defect.DefectID as DefectID,
                                    TP_PM_Defect.Defectname as DefectName,
                                    TP_PM_Defect.Defectcode as DefectCode,
                                    TP_PM_Defect.Defectpositionid as DefectPositionID,
                                    TP_PM_Defect.Defectpositionname as DefectPositionName,
                                    TP_PM_Defect.Defectpositioncode as DefectPositionCode,
                                    TP_PM_Defect.Defectprocedureid as DefectProcedureID,
                                    TP_PM_Defect.Defectprocedurename as DefectProcedureName,
                                    TP_PM_Defect.Defectprocedurecode as DefectProcedureCode,
                                    TP_PM_Defect.Defectuserid as DefectUserID,
                                    TP_PM_Defect.Defectusername as DefectUserName,
                                    TP_PM_Defect.Defectusercode as DefectUserCode,
                                    TP_PM_Defect.DefectJobs as Jobs,
                                    nvl(TP_PM_Defect.MissedUserID,-1) as MissedUserID,
                                    TP_PM_Defect.MissedUserCode,
                                    TP_PM_Defect.MissedUserName,
                                    TP_MST_Jobs.Jobsname as JobsText,
                                    TP_PM_Defect.Remarks as DefectRemarks,
                                    TP_PM_Defect.Productiondataid as ProductionDataID,
                                    nvl(TP_PM_Defect.DefectProductionDataID,0) as DefectProductionDataID,
                                    TP_PM_Defect.Defectfine as DefectFineID,
                                    TP_MST_DefectFine.DefectFineCode as DefectFineValue,
                                    TP_PM_Defect.SpecialDefect,
                                    TP_PM_Defect.DefectDeductionNum,
                                    TP_PM_Defect.CheckTime
                                    from TP_PM_Defect
                                    left join TP_MST_Jobs
                                    on TP_PM_Defect.Defectjobs=TP_MST_Jobs.JobsID
                                    left join TP_MST_DefectFine
                                    on TP_PM_Defect.Defectfine= TP_MST_DefectFine.DefectFineid
                                    where TP_PM_Defect.Productiondataid =:ProductionDataID";
                // Responsible staff for every defect of this record, found through the subquery on
                // TP_PM_Defect. ProductionDefectID links each row back to its defect row.
                string defectResSql = @"select 
                               TP_PM_DefectResponsible.ProductionDefectID as ProductionDefectID,
                               TP_PM_DefectResponsible.Staffid as StaffID,
                               TP_HR_Staff.Staffcode as StaffCode,
                               TP_HR_Staff.Staffname as StaffName,
                               TP_PM_DefectResponsible.Staffstatus as StaffStatus,
                               TP_PM_DefectResponsible.UJobsID,
                               TP_PM_DefectResponsible.SJobsID
                               from TP_PM_DefectResponsible
                               left join TP_HR_Staff
                               on TP_PM_DefectResponsible.StaffID=TP_HR_Staff.Staffid
                               where TP_PM_DefectResponsible.Productiondefectid in
                               (
                                select ProductionDefectID from TP_PM_Defect where TP_PM_Defect.Productiondataid=:ProductionDataID
                               )";
                // Thumbnail and full image paths for every defect of the record, linked by
                // ProductionDefectID.
                string defectImgSql = @" select
                               TP_PM_DefectImage.ProductionDefectID,
                               TP_PM_DefectImage.Thumbnailpath,
                               TP_PM_DefectImage.Imagepath
                               from TP_PM_DefectImage
                               where TP_PM_DefectImage.Productiondefectid in
                               (
                                select ProductionDefectID from TP_PM_Defect where TP_PM_Defect.Productiondataid=:ProductionDataID
                                 )";
                // Same shape as the responsible-staff query, but reads the missed-responsible
                // table, so both tables share the same columns.
                string defectMissResSql = @"select 
                               TP_PM_DefectMissedResponsible.ProductionDefectID as ProductionDefectID,
                               TP_PM_DefectMissedResponsible.Staffid as StaffID,
                               TP_HR_Staff.Staffcode as StaffCode,
                               TP_HR_Staff.Staffname as StaffName,
                               TP_PM_DefectMissedResponsible.Staffstatus as StaffStatus,
                               TP_PM_DefectMissedResponsible.UJobsID,
                               TP_PM_DefectMissedResponsible.SJobsID
                               from TP_PM_DefectMissedResponsible
                               left join TP_HR_Staff
                               on TP_PM_DefectMissedResponsible.StaffID=TP_HR_Staff.Staffid
                               where TP_PM_DefectMissedResponsible.Productiondefectid in
                               (
                                select ProductionDefectID from TP_PM_Defect where TP_PM_Defect.Productiondataid=:ProductionDataID
                               )";
                // One parameter array serves all five queries, since each uses :ProductionDataID
                // exactly once.
                OracleParameter[] param = new OracleParameter[]
                {
                 new OracleParameter(":ProductionDataID",OracleDbType.Int32,productionDataID,ParameterDirection.Input),
                };
                // Each result is assumed to hold a Tables[0]. Renaming it gives the caller stable
                // table names to look up in the returned DataSet.
                DataSet productionData = connection.GetSqlResultToDs(productionDataSql, param);
                productionData.Tables[0].TableName = "TP_PM_ProductionData";
                DataSet defectData = connection.GetSqlResultToDs(defectDataSql, param);
                defectData.Tables[0].TableName = "TP_PM_Defect";
                DataSet defectResponsible = connection.GetSqlResultToDs(defectResSql, param);
                defectResponsible.Tables[0].TableName = "TP_PM_DefectResponsible";
                DataSet defectImage = connection.GetSqlResultToDs(defectImgSql, param);
                defectImage.Tables[0].TableName = "TP_PM_DefectImage";
                DataSet defectMissResponsible = connection.GetSqlResultToDs(defectMissResSql, param);
                defectMissResponsible.Tables[0].TableName = "TP_PM_DefectMissedResponsible";
                // Copy is needed because a DataTable that already belongs to a DataSet cannot be
                // added to another one. Adding the original would throw.
                returnData.Tables.Add(productionData.Tables[0].Copy());
                returnData.Tables.Add(defectData.Tables[0].Copy());
                returnData.Tables.Add(defectResponsible.Tables[0].Copy());
                returnData.Tables.Add(defectImage.Tables[0].Copy());
                returnData.Tables.Add(defectMissResponsible.Tables[0].Copy());
                // An id that matches nothing still returns all five tables, each with its columns
                // and no rows.
                return returnData;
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
        /// The BindDefectImage.
        /// </summary> 
        /// <param name="imagePath">The imagePath</param>
        /// <returns>A stream of image</returns>
        public static Stream BindDefectImage(string imagePath)
        {
            try
            {
                // The base directory is normalized and given a trailing separator, so the prefix
                // test below cannot let a sibling folder through. For example, base "C:\app\" does
                // not prefix "C:\app2\x.jpg", while "C:\app" would.
                string baseDirectory = Path.GetFullPath(AppDomain.CurrentDomain.BaseDirectory);
                if (!baseDirectory.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    baseDirectory += Path.DirectorySeparatorChar;
                }

                // GetFullPath resolves ".." segments, so an imagePath such as "..\other\x.jpg"
                // ends outside the base directory and is rejected below.
                string fullPath = Path.GetFullPath(AppDomain.CurrentDomain.BaseDirectory + imagePath);
                // The comparison ignores case, so a path that differs from the base only in letter
                // case still counts as inside.
                if (!fullPath.StartsWith(baseDirectory, StringComparison.OrdinalIgnoreCase))
                {
                    throw new ArgumentException("The image path is outside the application directory.", "imagePath");
                }

                // The file is opened read-only with FileShare.Read, so other readers are not
                // blocked. The caller receives the open stream and must dispose it.
                FileStream fs = new FileStream(fullPath, FileMode.Open, FileAccess.Read, FileShare.Read);
                return fs;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// The GetDutyStaffByUserJobsID.
        /// </summary>
        /// <returns>A DataSet of duty staff</returns>
        public static DataSet GetDutyStaffByUserJobsID(int jobs, SUserInfo sUserInfo, int userid)
        {
            // Looks up the staff bound to one user under one user-job id, limited to active staff
            // (valueflag '1') in status 1 or 2.
            IDBConnection connection = ClsDbFactory.CreateDBConnection(DataBaseType.ORACLE, DataManager.ConnectionString);
            try
            {
                connection.Open();
                // UJobsID is returned under the name SJobsID. The inner join drops any link whose
                // staff row does not exist.
                string sqlStr = @"select 
                             TP_HR_Staff.StaffID,TP_HR_Staff.StaffCode,TP_HR_Staff.StaffName,TP_HR_Staff.StaffStatus,TP_MST_UserStaff.UJobsID as SJobsID
                            from  TP_MST_UserStaff
                            inner join TP_HR_Staff
                            on TP_MST_UserStaff.Staffid=TP_HR_Staff.Staffid
                            where TP_MST_UserStaff.Ujobsid=:jobs and  TP_MST_UserStaff.Userid=:userid
                            and TP_HR_Staff.valueflag = '1' and TP_HR_Staff.StaffStatus in (1,2) ";
                OracleParameter[] param = new OracleParameter[]
                {
                 new OracleParameter(":jobs",OracleDbType.Int32,jobs,ParameterDirection.Input),
                 new OracleParameter(":userid",OracleDbType.Int32,userid,ParameterDirection.Input),
                };
                // The whole DataSet is returned. A user or job with no matching link gives an
                // empty table.
                DataSet returnDs = connection.GetSqlResultToDs(sqlStr, param);
                return returnDs;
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
        /// 报损校验
        /// </summary>
        /// <param name="BarCode">报损产品编码</param>
        /// <param name="sUserInfo">The userInfo.</param>
        /// <returns>The check result</returns>
        public static string ScrapProductChack(string BarCode, SUserInfo sUserInfo)
        {
            // Returns a coded string: "2" when the barcode is not in production, "3:" plus the
            // procedure name when the user lacks permission for that procedure, "4:" plus a
            // message when the product is blocked, and otherwise "1" or "0" from the latest scrap
            // record.
            IDBConnection connection = ClsDbFactory.CreateDBConnection(DataBaseType.ORACLE, DataManager.ConnectionString);
            try
            {
                connection.Open();
                // userpurview is 1 when the user has a type-10 permission row for the current
                // procedure, or one with purviewid -1 that covers every procedure. Otherwise it is
                // null. rownum = 1 keeps the scalar subquery to a single row.
                string sql = @"SELECT inp.procedureid
      ,p.procedurename
      ,p.MODELTYPE
      ,(SELECT 1
          FROM tp_mst_userpurview t
         WHERE t.purviewtype = 10
           AND t.userid = :userid
           AND (t.purviewid = -1 OR t.purviewid = inp.procedureid)
           AND rownum = 1) userpurview
  FROM tp_pm_inproduction inp
  LEFT JOIN tp_pc_procedure p
    ON p.procedureid = inp.procedureid
 WHERE inp.barcode = :barcode";

                OracleParameter[] para = new OracleParameter[]
                {
                    new OracleParameter(":userid", OracleDbType.Int32, sUserInfo.UserID, ParameterDirection.Input),
                    new OracleParameter(":barcode", OracleDbType.Varchar2, BarCode, ParameterDirection.Input),
                };
                // No row in tp_pm_inproduction for the barcode means it is not currently in
                // production, so "2" is returned before any other check.
                DataTable resultData = connection.GetSqlResultToDt(sql, para);
                if (resultData == null || resultData.Rows.Count == 0)
                {
                    return "2";
                }

                // Only the first row is examined if the barcode appears more than once.
                object user_purview = resultData.Rows[0]["userpurview"];
                if (user_purview == null || user_purview == DBNull.Value)
                {
                    return "3:" + resultData.Rows[0]["procedurename"];
                }

                // MODELTYPE comes from a left join, so a missing procedure row would give DBNull,
                // and Convert.ToInt32 throws on DBNull.
                int modeltype = Convert.ToInt32(resultData.Rows[0]["MODELTYPE"]);
                switch (modeltype)
                {
                    // Products sitting in any of these four procedure model types cannot be
                    // scrapped, and the Chinese message is passed back after the "4:" prefix.
                    case (int)ProcedureModelType.GroutingProduction:
                    case (int)ProcedureModelType.TemplateProduction:
                    case (int)ProcedureModelType.DryingProduction:
                    case (int)ProcedureModelType.SavingProduction:
                        {
                            return "4:该产品处于无法报损的特殊工序中";
                        }
                }

                //检查是否被挂起
                sql = @"SELECT 1 AS RES
  FROM TP_PM_PRODUCTSUSPEND PS
 INNER JOIN TP_PM_GROUTINGDAILYDETAIL GDD
    ON GDD.GROUTINGDAILYDETAILID = PS.GROUTINGDAILYDETAILID
 WHERE GDD.BARCODE = :Barcode";

                // The suspend check looks for a TP_PM_PRODUCTSUSPEND row tied to this barcode
                // through its grouting daily detail.
                OracleParameter[] parasSuspend = new OracleParameter[]
                {
                    new OracleParameter(":Barcode", OracleDbType.NVarchar2, BarCode, ParameterDirection.Input),
                };
                // Any non-null result is treated as a suspension record and stops the check with a
                // "4:" message.
                object susRes = connection.GetSqlResultToObj(sql, parasSuspend);
                if (susRes != null)
                {
                    return "4:该产品被挂起";
                }

                string result;
                // Picks the most recent active, non-recycled scrap record whose AuditStatus is 0
                // or 1. The same barcode is bound twice because the outer query and the
                // max(CreateTime) subquery each have their own placeholder.
                string sql2 = "select GoodsLevelTypeID,AuditStatus from TP_PM_ScrapProduct  where BarCode=:BarCode1 " +
                                    "and CreateTime=(select max(CreateTime)  from TP_PM_ScrapProduct  where BarCode=:BarCode2 " +
                                    "and ValueFlag=1 and (AuditStatus = 0 or AuditStatus = 1) and recyclingflag=0)  " +
                                    "and ValueFlag=1 and (AuditStatus = 0 or AuditStatus = 1) and recyclingflag=0";
                OracleParameter[] parasScrap = new OracleParameter[]
                {
                    new OracleParameter(":BarCode1", OracleDbType.NVarchar2, BarCode, ParameterDirection.Input),
                    new OracleParameter(":BarCode2", OracleDbType.NVarchar2, BarCode, ParameterDirection.Input),
                };
                DataSet ds = connection.GetSqlResultToDs(sql2, parasScrap);
                // Outcome table: no such record gives "1". GoodsLevelTypeID 9 with AuditStatus 1
                // gives "1". Any other type with AuditStatus 1 gives "0". AuditStatus 0 gives "1".
                // For example, type 5 and status 1 yields "0". If two records share the latest
                // CreateTime, only the first row is read.
                if (ds.Tables[0].Rows.Count == 0)
                {
                    result = "1";
                }
                else if (ds.Tables[0].Rows[0]["GOODSLEVELTYPEID"].ToString().Equals("9") && ds.Tables[0].Rows[0]["AUDITSTATUS"].ToString().Equals("1"))
                {
                    result = "1";
                }
                else if (ds.Tables[0].Rows[0]["GOODSLEVELTYPEID"].ToString() != "9" && ds.Tables[0].Rows[0]["AUDITSTATUS"].ToString().Equals("1"))
                {
                    result = "0";
                }
                else
                {
                    result = "1";
                }
                return result;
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
        /// 在制产品数据
        /// </summary>
        /// <param name="BarCode">产品编码</param>
        /// <returns>A DataSet of in-production and production data</returns>
        public static DataSet GetInProductionAndProductionData(string BarCode, SUserInfo sUserInfo)
        {
            // The tables are added in order. The first is either the in-production or the
            // finished-product data, and the last is the production history.
            DataSet returnSet = new DataSet();
            IDBConnection connection = ClsDbFactory.CreateDBConnection(DataBaseType.ORACLE, DataManager.ConnectionString);
            try
            {
                connection.Open();
                StringBuilder sb = new StringBuilder();

                // The constant endmode column, 1 here and 2 for finished products, tells the
                // caller which source the first table came from.
                sb.Append("Select inp.*, p.ProcedureCode,p.ProcedureName, inp.ModelType as ProcedureModelTypeID,1 as endmode from TP_PM_InProduction inp ");
                sb.Append(" inner join tp_pc_Procedure p on p.ProcedureID = inp.ProcedureID ");
                sb.Append(" where inp.Barcode=:Barcode and inp.ValueFlag=1");
                OracleParameter[] param = new OracleParameter[]{
                   new OracleParameter(":Barcode",OracleDbType.NVarchar2,BarCode,ParameterDirection.Input)
                   };
                DataTable inProductionData = connection.GetSqlResultToDt(sb.ToString(), param);

                //没有在制记录查询成品表
                if (inProductionData != null)
                {
                    // A barcode with an active in-production row never reaches the
                    // finished-product query.
                    if (inProductionData.Rows.Count > 0)
                    {
                        returnSet.Tables.Add(inProductionData);
                    }
                    else
                    {
                        // The same param array is reused because the finished-product query uses
                        // the same :Barcode placeholder.
                        sb.Clear();
                        sb.Append("Select fp.*,2 as endmode from TP_PM_FinishedProduct fp ");
                        sb.Append(" where fp.Barcode=:Barcode and fp.ValueFlag=1");

                        DataTable finishedProductData = connection.GetSqlResultToDt(sb.ToString(), param);
                        // If this query gives null, nothing is added, and the production history
                        // becomes the only table in the result.
                        if (finishedProductData != null)
                        {
                            returnSet.Tables.Add(finishedProductData);
                        }
                    }
                }
                else
                {
                    // A null in-production result ends the method with null, before the setting or
                    // history is read.
                    return null;
                }

                //增加系统参数：S_PM_015 是否统计重出品工序资料
                //当取消统计重出品工序资料时，过滤重出品工序资料
                DataSet dsSetting = CommonModuleLogic.CommonModuleLogic.GetSysSettingBySettingType("S_PM_015", sUserInfo);
                string settingValue = null;
                // A missing setting leaves settingValue null, which keeps every history row.
                if (dsSetting != null && dsSetting.Tables.Count > 0 && dsSetting.Tables[0].Rows.Count > 0)
                {
                    settingValue = dsSetting.Tables[0].Rows[0]["SettingValue"].ToString();
                }

                sb.Clear();
                sb.Append("Select ProductionDataID,ProcedureID,ProcedureName,ProcedureCode from TP_PM_ProductionDataIn where Barcode=:Barcode and ValueFlag=1 ");
                // Only the value "0" adds the MODELTYPE <> 5 filter. Writing the literal first
                // means a null settingValue compares as false instead of throwing.
                if ("0" == settingValue)
                {
                    sb.Append(" and MODELTYPE <> 5"); //0 = 否
                }
                // History is ordered by ascending ProductionDataID, oldest record first.
                sb.Append(" order by ProductionDataid");
                DataTable prodData = connection.GetSqlResultToDt(sb.ToString(), param);
                if (prodData != null)
                {
                    returnSet.Tables.Add(prodData);
                }
                else
                {
                    // A null history result makes the whole method return null, even when the
                    // first table was found.
                    return null;
                }
                return returnSet;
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
        /// 查看用户信息非离职
        /// </summary>
        /// <param name="sUserInfo">The userInfo.</param> 
        /// <returns>A DataSet of User</returns>
        public static DataSet SearchHrStaffInfo(int userId, SUserInfo sUserInfo)
        {
            // Returns the staff linked to one user in the caller's account, limited to staff in
            // status 1 or 2.
            IDBConnection connection = ClsDbFactory.CreateDBConnection(DataBaseType.ORACLE, DataManager.ConnectionString);
            try
            {
                connection.Open();
                // The WHERE condition on TUser.Userid discards rows where the left joins to
                // user-staff or user found nothing, so only linked staff are returned. In Oracle
                // '' is NULL, so Remarks is always null. One user linked to several staff gives
                // several rows.
                string sql = @" SELECT TUser.userid,Staff.Staffid,Staff.Staffname,Staff.Organizationid,
  Staff.Jobs,Staff.Staffstatus,Staff.Staffcode,'' Remarks,
  (CASE Staff.staffStatus
  WHEN 0 THEN '未入职'
  WHEN 1 THEN '试用 '
  WHEN 2 THEN '转正'
  WHEN 3 THEN '离职'
  ELSE ''
  END) AS staffStatusName,
  Jobs.Jobsname,Org.Organizationname,TUser.UserCode,TUserJobs.Jobsname as UJobsName,TUserJobs.JobsId as UJobsId
  FROM TP_HR_Staff Staff 
  LEFT JOIN TP_MST_Jobs Jobs ON Jobs.Jobsid = Staff.Jobs 
  LEFT JOIN TP_MST_Organization Org ON Org.Organizationid = Staff.Organizationid 
  LEFT JOIN TP_MST_UserStaff TUserStaff on TUserStaff.StaffID = Staff.StaffID 
  LEFT JOIN TP_MST_User TUser on TUserStaff.Userid = TUser.Userid
  LEFT JOIN TP_MST_Jobs TUserJobs on TUserJobs.Jobsid = TUserStaff.Ujobsid
  WHERE Staff.Accountid = :accountID 
  AND TUser.Userid  = :userId
  AND Staff.Staffstatus in(1,2)";
                // The account id comes from the calling user's session info, so rows from other
                // accounts are excluded even for a matching userId.
                OracleParameter[] param = new OracleParameter[]
                {
                 new OracleParameter(":accountID",OracleDbType.Int32,sUserInfo.AccountID,ParameterDirection.Input),
                 new OracleParameter(":userId",OracleDbType.Int32,userId,ParameterDirection.Input),
                };
                // The full DataSet is returned, with an empty table when no staff match.
                DataSet ret = connection.GetSqlResultToDs(sql, param);
                return ret;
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

    }
}

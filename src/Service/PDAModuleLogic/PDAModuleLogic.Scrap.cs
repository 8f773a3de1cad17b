/*
 * Three static queries on scrap data share one pattern: each opens its own Oracle connection from
 * the factory, runs SQL, and closes the connection in a finally block, so no connection or other
 * state carries over between calls and they can be called in any order. GetScrapFuntion returns 1
 * or 0 depending on whether the caller has any matching active function.
 * GetScrapProductAuditStatus maps a barcode to a pending scrap record ID. GetScrapProductInfo
 * returns the scrap records of one account for which the user is listed as responsible.
 */
using System;
using Brisalin.IBOSS.PRD.Basics.DataAccess;
using Brisalin.IBOSS.PRD.Service.CommonModuleLogic;
using Brisalin.IBOSS.PRD.Service.DataModels;
using System.Data;
using Oracle.DataAccess.Client;

namespace Brisalin.IBOSS.PRD.Service.PDAModuleLogic
{
    public partial class PDAModuleLogic
    {
        #region 查询是否有报废功能

        /// <summary>
        /// The result depends only on whether the chosen query returns at least one row. ToUpper
        /// makes "system" or "Admin" match too; a null usercode throws inside the try and is
        /// rethrown.
        /// </summary>
        public static int GetScrapFuntion(string usercode, SUserInfo userInfo)
        {
            IDBConnection dbConnection = ClsDbFactory.CreateDBConnection(DataBaseType.ORACLE, DataManager.ConnectionString);

            try
            {
                dbConnection.Open();
                string strSql = "";
                // The SYSTEM branch ignores userInfo and only checks whether any of the three
                // fixed function codes is active.
                if (usercode.ToUpper() == "SYSTEM")
                {
                    strSql = @"SELECT Functionlevel,
                                    FunctionCode,
                                    FunctionName,
                                    FullName,
                                    FunctionFlag,
                                    FunctionButtonFlag,
                                    FormName,
                                    ButtonName
                                FROM TP_SYS_Function
                                  WHERE ValueFlag = 1
                                    AND (FunctionCode = '01'
                                    OR FunctionCode = '0101'
                                    OR FunctionCode = '010101')";

                }
                else if (usercode.ToUpper() == "ADMIN")
                {
                    // ADMIN matches any active code starting with 01 except exactly 0101 and
                    // 010101. For example, 010102 passes both inequality tests and counts.
                    strSql = @"  SELECT Functionlevel,
                                        FunctionCode,
                                        FunctionName,
                                        FullName,
                                        FunctionFlag,
                                        FunctionButtonFlag,
                                        FormName,
                                        ButtonName
                                    FROM TP_SYS_Function WHERE ValueFlag = 1
                                        AND FunctionCode LIKE  '01%' 
                                        AND FunctionCode <>  '0101'
                                        AND FunctionCode <>  '010101'";
                }
                else
                {
                    // Rights with FunctionCode '[ALL]' join to every function. The instr(...) = 1
                    // test keeps only codes that begin with 060401: 06040102 qualifies, but
                    // 01060401 does not.
                    strSql = @"SELECT F.Functionlevel,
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
                                AND F.FunctionCode NOT LIKE  '0102%' and instr(F.FunctionCode, '060401') = 1";
                    // Appended after the fixed WHERE clause, so only rights rows of the calling
                    // user are considered.
                    strSql += " AND R.UserID =  " + userInfo.UserID;

                }
                DataSet ds = dbConnection.GetSqlResultToDs(strSql);
                // When ds is not null, its first table is expected to exist.
                if (ds != null && ds.Tables[0].Rows.Count > 0)
                {
                    return 1;
                }
                else
                {
                    return 0;
                }
            }
            catch (Exception e)
            {
                // The finally block still runs after the rethrow, so the connection is closed on
                // failure too.
                throw e;
            }
            finally
            {
                // If Open itself failed, the state is not Open and Close is skipped.
                if (dbConnection.ConnState == ConnectionState.Open)
                {
                    dbConnection.Close();
                }
            }
        }

        #endregion

        #region 查询一个产品未完成的报废单ID，未报废返回0

        /// <summary>
        /// Returns 0 in three cases: the barcode is not in TP_PM_INPRODUCTION, its inscrapflag is
        /// "0", or no scrap record with AuditStatus 0 or 2 exists. Otherwise it returns the highest
        /// matching ScrapProductID.
        /// </summary>
        public static int GetScrapProductAuditStatus(string BarCode)
        {
            IDBConnection dbConnection = ClsDbFactory.CreateDBConnection(DataBaseType.ORACLE, DataManager.ConnectionString);

            try
            {
                dbConnection.Open();
                string strSql = "select inscrapflag from  TP_PM_INPRODUCTION where barcode=:BarCode";
                IDataParameter[] parameters = new IDataParameter[]
                {
                    new OracleParameter(":BarCode", OracleDbType.NVarchar2, (object)BarCode ?? DBNull.Value, ParameterDirection.Input)
                };
                DataSet ds = dbConnection.GetSqlResultToDs(strSql, parameters);
                if (ds != null && ds.Tables[0].Rows.Count > 0)
                {
                    // The comparison uses the string form of the value. A database null becomes an
                    // empty string, which is not "0", so it goes on to the scrap-record lookup.
                    if (ds.Tables[0].Rows[0]["inscrapflag"].ToString() == "0")
                    {
                        return 0;
                    }
                    else
                    {
                        // Descending order puts the highest ID first. For example, with ID 15 at
                        // status 0 and ID 22 at status 2, the method returns 22.
                        strSql = @"Select ScrapProductID from TP_PM_ScrapProduct where ValueFlag=1 
                            and BarCode=:BarCode and (AuditStatus=0 or AuditStatus=2) order by ScrapProductid desc ";
                        // A fresh parameter array carries the same barcode value for the second
                        // query.
                        parameters = new IDataParameter[]
                        {
                            new OracleParameter(":BarCode", OracleDbType.NVarchar2, (object)BarCode ?? DBNull.Value, ParameterDirection.Input)
                        };
                        ds = dbConnection.GetSqlResultToDs(strSql, parameters);
                        // Unlike the first query, ds is not checked for null here.
                        if (ds.Tables[0].Rows.Count == 0)
                            return 0;
                        else
                            return Convert.ToInt32(ds.Tables[0].Rows[0]["ScrapProductID"]);
                    }
                }
                else
                {
                    return 0;
                }
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                if (dbConnection.ConnState == ConnectionState.Open)
                {
                    dbConnection.Close();
                }
            }
        }
        #endregion

        #region 查询报废产品信息

        /// <summary>
        /// The DataSet from the query is returned unchanged. Rows are ordered by newest CreateTime
        /// first, with ties broken by the higher ScrapProductID.
        /// </summary>
        public static DataSet GetScrapProductInfo(string usercode, SUserInfo userInfo)
        {
            IDBConnection dbConnection = ClsDbFactory.CreateDBConnection(DataBaseType.ORACLE, DataManager.ConnectionString);

            try
            {
                dbConnection.Open();
                // The EXISTS subquery lists a scrap record once even when several responsible rows
                // name the same user, where a join would repeat it.
                string strSql = @"Select sp.ScrapProductID, sp.BarCode, sp.GoodsCode, sp.GoodsLevelTypeID, sp.ScrapType,
                                         sp.AuditStatus, sp.AuditDate, sp.CreateTime
                                    from TP_PM_ScrapProduct sp
                                   where sp.ValueFlag = 1
                                     and sp.AccountID = :AccountID
                                     and exists (select 1 from TP_PM_ScrapResponsible sr
                                                  where sr.ScrapProductID = sp.ScrapProductID and sr.UserCode = :UserCode)
                                   order by sp.CreateTime desc, sp.ScrapProductID desc";
                // A null usercode is bound as DBNull. Because a SQL equality with NULL is never
                // true, no rows are returned in that case.
                IDataParameter[] parameters = new IDataParameter[]
                {
                    new OracleParameter(":AccountID", OracleDbType.Int32, userInfo.AccountID, ParameterDirection.Input),
                    new OracleParameter(":UserCode", OracleDbType.NVarchar2, (object)usercode ?? DBNull.Value, ParameterDirection.Input)
                };
                return dbConnection.GetSqlResultToDs(strSql, parameters);
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                if (dbConnection.ConnState == ConnectionState.Open)
                {
                    dbConnection.Close();
                }
            }
        }

        #endregion
    }
}

/*
 * Reads one account's system setting. It opens a connection, runs a parameterized query on
 * TP_MST_SystemSetting, and closes the connection in finally whether the query succeeds or throws.
 */
using System;
using System.Data;
using Brisalin.IBOSS.PRD.Basics.DataAccess;
using Brisalin.IBOSS.PRD.Service.DataModels;
using Oracle.DataAccess.Client;

namespace Brisalin.IBOSS.PRD.Service.CommonModuleLogic
{
    /// <summary>
    /// 共通逻辑
    /// </summary>
    public class CommonModuleLogic
    {
        #region 取得系统参数
        /// <summary>
        /// 根据参数代码取得帐套的系统参数
        /// </summary>
        /// <param name="settingType">参数代码</param>
        /// <param name="sUserInfo">用户信息</param>
        /// <returns>SettingCode, SettingValue</returns>
        public static DataSet GetSysSettingBySettingType(string settingType, SUserInfo sUserInfo)
        {
            // A new connection is built on each call from the shared connection string, so
            // DataManager.ConnectionString must be set first.
            IDBConnection connection = ClsDbFactory.CreateDBConnection(DataBaseType.Oracle, DataManager.ConnectionString);
            try
            {
                connection.Open();
                string sql = @"SELECT SettingCode, SettingValue
  FROM TP_MST_SystemSetting
 WHERE AccountID = :accountID
   AND SettingCode = :settingCode";
                // Parameter names match the :accountID and :settingCode markers in the SQL, so the
                // values are bound rather than pasted into the text.
                OracleParameter[] param = new OracleParameter[]
                {
                    new OracleParameter(":accountID", OracleDbType.Int32, sUserInfo.AccountID, ParameterDirection.Input),
                    new OracleParameter(":settingCode", OracleDbType.Varchar2, settingType, ParameterDirection.Input)
                };
                // finally runs after this return value has been computed, so the connection closes
                // only once the DataSet is filled.
                return connection.GetSqlResultToDs(sql, param);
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
    }
}

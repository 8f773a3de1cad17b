/*
 * Checks a login request against the database and the server hardware key in a fixed order. It
 * returns the first failing LoginStatus, or success with a filled SUserInfo. One connection is
 * opened and used for the account lookup and then the user lookup. That connection is closed in
 * finally on every path, including early returns and exceptions.
 */
using System;
using System.Data;
using Brisalin.IBOSS.PRD.Basics.BaseResources;
using Brisalin.IBOSS.PRD.Basics.DataAccess;
using Brisalin.IBOSS.PRD.Service.DataModels;
using Brisalin.IBOSS.PRD.WCF.DataModels;
using Oracle.DataAccess.Client;
using SoftDog;

namespace Brisalin.IBOSS.PRD.Service.DKIBOSSPRDLogic
{
    /// <summary>
    /// 登录逻辑
    /// </summary>
    public class DKIBOSSPRDLogic
    {
        #region 登录
        /// <summary>
        /// 登录：帐套、用户、密码，然后服务器加密锁
        /// </summary>
        /// <param name="requestEntity">登录请求</param>
        /// <param name="loginType">登录类型（2：PDA）</param>
        /// <returns>登录结果</returns>
        public static LoginResultEntity DoLogin(LoginRequestEntity requestEntity, string loginType)
        {
            LoginResultEntity result = new LoginResultEntity();
            IDBConnection connection = ClsDbFactory.CreateDBConnection(DataBaseType.Oracle, DataManager.ConnectionString);
            try
            {
                connection.Open();
                // Maps the account code to its ID, which is null when no row matches. The boxed ID
                // is reused as the :accountID value in the user query below.
                object accountID = connection.GetSqlResultToObj("SELECT AccountID FROM TP_MST_Account WHERE AccountCode = :accountCode",
                    new IDataParameter[] { new OracleParameter(":accountCode", OracleDbType.Varchar2, requestEntity.AccountCode, ParameterDirection.Input) });
                if (accountID == null)
                {
                    result.LoginStatus = (int)LoginStatus.AccountNotFound;
                    return result;
                }

                string sql = @"SELECT UserID, UserCode, UserName, Password, IsGroutingWorker, ValueFlag, IsLocked
  FROM TP_MST_User
 WHERE AccountID = :accountID
   AND UserCode = :userCode";
                DataTable user = connection.GetSqlResultToDt(sql, new IDataParameter[]
                {
                    new OracleParameter(":accountID", OracleDbType.Int32, accountID, ParameterDirection.Input),
                    new OracleParameter(":userCode", OracleDbType.Varchar2, requestEntity.UserCode, ParameterDirection.Input)
                });
                // No row for that user code within that account gives UserNotExsit.
                if (user.Rows.Count == 0)
                {
                    result.LoginStatus = (int)LoginStatus.UserNotExsit;
                    return result;
                }
                // Appending "" turns both sides into strings, so the comparison is ordinal and
                // case-sensitive and needs no null check.
                if (user.Rows[0]["Password"] + "" != requestEntity.Password + "")
                {
                    result.LoginStatus = (int)LoginStatus.UserPasswordError;
                    return result;
                }
                // These checks run after the password check and in this order, so a user who is
                // both disabled and locked gets UserIsShudDone, and a wrong password is reported
                // before either.
                if (user.Rows[0]["ValueFlag"] + "" == "0")
                {
                    result.LoginStatus = (int)LoginStatus.UserIsShudDone;
                    return result;
                }
                if (user.Rows[0]["IsLocked"] + "" == "1")
                {
                    result.LoginStatus = (int)LoginStatus.UserIsLocked;
                    return result;
                }

                // 服务器加密锁
                if (!ServerSoftDog.FindServerKey())
                {
                    // The hardware key is checked only after all user checks pass, so a missing
                    // key is reported only for otherwise valid credentials.
                    result.LoginStatus = (int)LoginStatus.NOFIND_SERVER;
                    return result;
                }

                // Convert.ToInt32 throws if UserID or IsGroutingWorker is DBNull, and the catch
                // passes that exception to the caller. ToString on a DBNull name gives empty text.
                // Each success gets a fresh random GUID as SessionKey.
                result.CurrentUserEntity = new SUserInfo
                {
                    AccountID = Convert.ToInt32(accountID),
                    UserID = Convert.ToInt32(user.Rows[0]["UserID"]),
                    UserCode = user.Rows[0]["UserCode"].ToString(),
                    UserName = user.Rows[0]["UserName"].ToString(),
                    IsGroutingWorker = Convert.ToInt32(user.Rows[0]["IsGroutingWorker"]),
                    SessionKey = Guid.NewGuid().ToString()
                };
                // Only this path sets Sucess; every return above leaves CurrentUserEntity null.
                result.LoginStatus = (int)LoginStatus.Sucess;
                return result;
            }
            catch (Exception ex)
            {
                // Exceptions go to the caller instead of becoming a LoginStatus.
                throw ex;
            }
            finally
            {
                // Checking ConnState lets early returns and exceptions share one Close, and skips
                // Close when the connection never opened.
                if (connection.ConnState == ConnectionState.Open)
                {
                    connection.Close();
                }
            }
        }
        #endregion
    }
}

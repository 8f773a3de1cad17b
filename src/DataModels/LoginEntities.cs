/*
 * Request and result shapes for login. LoginRequestEntity carries the account code, user code and
 * password that DoLogin checks, and LoginResultEntity returns its status and user. PDALoginResult
 * holds flat fields for a PDA client, several of them as text.
 */
using System.Data;
using Brisalin.IBOSS.PRD.Service.DataModels;

namespace Brisalin.IBOSS.PRD.WCF.DataModels
{
    /// <summary>
    /// 登录请求
    /// </summary>
    public class LoginRequestEntity
    {
        public string AccountCode { get; set; }

        public string UserCode { get; set; }

        public string Password { get; set; }
    }

    /// <summary>
    /// 登录结果
    /// </summary>
    public class LoginResultEntity
    {
        /// <summary>
        /// 登录状态（LoginStatus）
        /// </summary>
        public int LoginStatus { get; set; }

        /// <summary>
        /// Set only when DoLogin succeeds; every failing status returns with this left null.
        /// </summary>
        public SUserInfo CurrentUserEntity { get; set; }

        /// <summary>
        /// 许可信息（表 Info：ValidityEnd）
        /// </summary>
        public DataSet LicenseInfo { get; set; }
    }

    /// <summary>
    /// PDA登录结果
    /// </summary>
    public class PDALoginResult
    {
        public int Status { get; set; }

        public string Message { get; set; }

        public string SessionKey { get; set; }

        public int AccountID { get; set; }

        public int UserID { get; set; }

        public string UserName { get; set; }

        /// <summary>
        /// Text here, while SUserInfo holds the same flag as an int.
        /// </summary>
        public string IsGroutingWorker { get; set; }

        public string ServerName { get; set; }

        public string ValidityEnd { get; set; }

        public string AppVersion { get; set; }

        public long ApkSize { get; set; }
    }
}

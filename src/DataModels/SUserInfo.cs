/*
 * Identity of the current user. Query methods such as GetSysSettingBySettingType read its
 * AccountID to limit their SQL to one account.
 */
namespace Brisalin.IBOSS.PRD.Service.DataModels
{
    /// <summary>
    /// 登录用户信息
    /// </summary>
    public class SUserInfo
    {
        /// <summary>
        /// DoLogin fills this with a new GUID string on each successful login; the example program
        /// leaves it null.
        /// </summary>
        public string SessionKey { get; set; }

        public int AccountID { get; set; }

        public int UserID { get; set; }

        public string UserCode { get; set; }

        public string UserName { get; set; }

        /// <summary>
        /// 是否成型工（1：是）
        /// </summary>
        public int IsGroutingWorker { get; set; }
    }
}

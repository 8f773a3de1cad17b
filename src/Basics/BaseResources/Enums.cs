/*
 * Status codes for login results and numeric IDs for procedure model types.
 */
namespace Brisalin.IBOSS.PRD.Basics.BaseResources
{
    /// <summary>
    /// 登录状态
    /// </summary>
    public enum LoginStatus
    {
        /// <summary>
        /// Values count from 0 in declaration order: Sucess is 0, UserPasswordError 3 and
        /// NOFIND_SERVER 11. DoLogin stores them as int in LoginResultEntity.LoginStatus, so
        /// reordering members changes the numbers returned.
        /// </summary>
        Sucess,
        AccountNotFound,
        UserNotExsit,
        UserPasswordError,
        MacIncorrect,
        TimeIncorrect,
        UserIsShudDone,
        UserIsLocked,
        CannotLogin,
        NEED_UPDATE,
        ERROR_SYSTEMDATE,
        NOFIND_SERVER,
        NOTSAME_COMPANY_SERVER,
        GET_CUSTOMER_CODE_FAIL,
        SERVER_TYPE_INCORRECT,
        SERVER_USERCOUNT_INCORRECT,
        SERVER_VALIDITYEND_INCORRECT,
        SERVERKEY_NOT_LICENSE,
        SERVER_HARDWAREID_INCORRECT,
        OPEN_CLIENT_SOFTDOG_FAIL,
        NOFIND_CLIENT_SOFTDOG,
        CLIENT_SOFTDOG_NOT_ACOEL,
        READ_CLIENT_SOFTDOG_INFO_FAIL,
        CLIENT_SOFTDOG_NOT_LICENSE
    }

    /// <summary>
    /// 工序模型类型（-1、5 为其它工序类型，由 SQL 直接使用）
    /// </summary>
    public enum ProcedureModelType
    {
        /// <summary>
        /// Values are explicit, so reordering members keeps them. -1 and 5 have no member, so
        /// casting those numbers gives an unnamed ProcedureModelType value.
        /// </summary>
        GroutingProduction = 1,
        TemplateProduction = 2,
        DryingProduction = 3,
        SavingProduction = 4
    }
}

/*
 * Message texts for server hardware-key check failures, plus a generic failure template.
 */
namespace Brisalin.IBOSS.PRD.Basics.BaseResources
{
    /// <summary>
    /// 系统消息
    /// </summary>
    public static class Messages
    {
        public const string MSG_SYS_W011 = "服务器加密锁的类型不正确";

        public const string MSG_SYS_W012 = "服务器加密锁的用户数不正确";

        public const string MSG_SYS_W013 = "服务器加密锁已超过有效期";

        public const string MSG_SYS_W015 = "服务器加密锁的硬件ID不正确";

        /// <summary>
        /// {0}{1}失败
        /// </summary>
        public const string MSG_CMN_W001 = "{0}{1}失败。";
    }
}

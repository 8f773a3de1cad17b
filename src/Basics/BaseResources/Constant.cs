/*
 * Shared constants: a status enum for service results, plus fixed strings for a PDA date-mismatch
 * message, a temporary folder name and an image file extension.
 */
namespace Brisalin.IBOSS.PRD.Basics.BaseResources
{
    /// <summary>
    /// 系统常量
    /// </summary>
    public static class Constant
    {
        /// <summary>
        /// 服务结果状态
        /// </summary>
        public enum ServiceResultStatus
        {
            /// <summary>
            /// Values are implicit and count from 0 in declaration order (Success 0, Failed 3,
            /// NoSearchResults 16), so inserting a member renumbers every member after it wherever
            /// the number is stored.
            /// </summary>
            Success,
            Succeed,
            Normal,
            Failed,
            Failure,
            Fail,
            Failed_NoResult,
            Abnormal,
            Error,
            ErrorData,
            ErrorResult,
            DataBaseError,
            Warning,
            Other,
            NoDate,
            NoResult,
            NoSearchResults
        }

        /// <summary>
        /// PDA登录：系统日期错误
        /// </summary>
        public const string PDA_RESULT_SYSTEMDATEERROR = "服务器与PDA的系统日期不一致";

        /// <summary>
        /// 临时文件夹（应用程序目录下）
        /// </summary>
        public const string SYSTEM_TEMP_PATH = "Temp";

        /// <summary>
        /// 图片保存格式
        /// </summary>
        public const string SYSTEM_IMAGE_FORMAT = ".jpg";
    }
}

/*
 * Uniform service return: a status, a numeric code, a message, and either a DataSet or any object
 * as data.
 */
using System.Data;
using Brisalin.IBOSS.PRD.Basics.BaseResources;

namespace Brisalin.IBOSS.PRD.WCF.DataModels
{
    /// <summary>
    /// 服务结果
    /// </summary>
    public class ServiceResultEntity
    {
        /// <summary>
        /// The initializer and the enum default agree, since Success is member 0.
        /// </summary>
        public Constant.ServiceResultStatus Status { get; set; } = Constant.ServiceResultStatus.Success;

        /// <summary>
        /// 其它状态（错误代码）
        /// </summary>
        public int OtherStatus { get; set; }

        public string Message { get; set; }

        public DataSet Data { get; set; }

        public object Result { get; set; }
    }
}

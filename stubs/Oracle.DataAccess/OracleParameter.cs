// Stand-in for ODP.NET's OracleParameter and OracleDbType (Oracle.DataAccess.Client), which cannot be
// had here. Only the constructors and members that the project calls; the values are handed on to
// Npgsql by OracleCommand.
using System.Data;

namespace Oracle.DataAccess.Client
{
    /// <summary>
    /// Oracle 数据类型（替代品：只含项目用到的成员）
    /// </summary>
    public enum OracleDbType
    {
        Date,
        Decimal,
        Int32,
        NVarchar2,
        RefCursor,
        Varchar2
    }

    /// <summary>
    /// Oracle 参数（替代品）
    /// </summary>
    public class OracleParameter : IDataParameter
    {
        public OracleParameter(string parameterName, object obj)
        {
            ParameterName = parameterName;
            Value = obj;
        }

        public OracleParameter(string parameterName, OracleDbType type)
        {
            ParameterName = parameterName;
            OracleDbType = type;
        }

        public OracleParameter(string parameterName, OracleDbType type, ParameterDirection direction)
            : this(parameterName, type)
        {
            Direction = direction;
        }

        public OracleParameter(string parameterName, OracleDbType type, object obj, ParameterDirection direction)
            : this(parameterName, type, direction)
        {
            Value = obj;
        }

        public OracleParameter(string parameterName, OracleDbType type, int size, object obj, ParameterDirection direction)
            : this(parameterName, type, obj, direction)
        {
        }

        /// <summary>
        /// 未指定类型时为 null（按值推断）
        /// </summary>
        public OracleDbType? OracleDbType { get; set; }

        public string ParameterName { get; set; }

        public object Value { get; set; }

        public ParameterDirection Direction { get; set; } = ParameterDirection.Input;

        public DbType DbType { get; set; }

        public bool IsNullable => true;

        public string SourceColumn { get; set; }

        public DataRowVersion SourceVersion { get; set; }
    }
}

/*
 * Defines the data-access contract. DataManager holds one process-wide connection string,
 * ClsDbFactory builds a connection or transaction object from it, and callers run SQL through
 * IDBConnection or IDBTransaction. Both factory methods return the Oracle implementations. For a
 * transaction the order is Connect, then queries, then Commit or Rollback, then Disconnect.
 */
using System.Data;
using Brisalin.IBOSS.PRD.Basics.DataAccess.Oracle;

namespace Brisalin.IBOSS.PRD.Basics.DataAccess
{
    /// <summary>
    /// 数据库类型
    /// </summary>
    public enum DataBaseType
    {
        Oracle,
        /// <summary>
        /// ORACLE is an alias with the same value as Oracle, so the two names compare equal and
        /// select the same member.
        /// </summary>
        ORACLE = Oracle
    }

    /// <summary>
    /// 数据库连接信息
    /// </summary>
    public static class DataManager
    {
        /// <summary>
        /// 数据库连接字符串
        /// </summary>
        public static string ConnectionString { get; set; }
    }

    /// <summary>
    /// 数据库访问对象工厂
    /// </summary>
    public static class ClsDbFactory
    {
        /// <summary>
        /// 创建数据库连接
        /// </summary>
        public static IDBConnection CreateDBConnection(DataBaseType dataBaseType, string connectionString)
        {
            // DataManager.ConnectionString must be set before this call, as Program.Main does; the
            // string is handed to the constructor as given.
            return new OracleDBConnection(connectionString);
        }

        /// <summary>
        /// 创建数据库事务
        /// </summary>
        public static IDBTransaction CreateDBTransaction(DataBaseType dataBaseType, string connectionString)
        {
            return new OracleDBTransaction(connectionString);
        }
    }

    /// <summary>
    /// 数据库连接（查询时连接未打开则打开，关闭由调用者负责）
    /// </summary>
    public interface IDBConnection
    {
        /// <summary>
        /// The logic classes read this in their finally blocks and call Close only when it is Open.
        /// </summary>
        ConnectionState ConnState { get; }

        void Open();

        void Close();

        DataSet GetSqlResultToDs(string sql, IDataParameter[] parameters = null);

        DataTable GetSqlResultToDt(string sql, IDataParameter[] parameters = null);

        /// <summary>
        /// 第一行第一列，没有行时为 null
        /// </summary>
        object GetSqlResultToObj(string sql, IDataParameter[] parameters = null);

        DataSet ExecStoredProcedure(string procedureName, IDataParameter[] parameters = null);
    }

    /// <summary>
    /// 数据库事务
    /// </summary>
    public interface IDBTransaction
    {
        /// <summary>
        /// Connect must come before any query or Commit, because it both opens the connection and
        /// starts the transaction.
        /// </summary>
        ConnectionState ConnState { get; }

        /// <summary>
        /// 打开连接并开始事务
        /// </summary>
        void Connect();

        void Commit();

        /// <summary>
        /// 回滚（没有未提交的事务时不做任何事）
        /// </summary>
        void Rollback();

        /// <summary>
        /// 回滚未提交的事务并关闭连接
        /// </summary>
        void Disconnect();

        DataSet GetSqlResultToDs(string sql, IDataParameter[] parameters = null);

        DataTable GetSqlResultToDt(string sql, IDataParameter[] parameters = null);

        /// <summary>
        /// 第一行第一列的文本，没有行时为 null
        /// </summary>
        string GetSqlResultToStr(string sql, IDataParameter[] parameters = null);

        /// <summary>
        /// 返回影响行数
        /// </summary>
        int ExecuteNonQuery(string sql, IDataParameter[] parameters = null);

        DataSet ExecStoredProcedure(string procedureName, IDataParameter[] parameters = null);
    }
}

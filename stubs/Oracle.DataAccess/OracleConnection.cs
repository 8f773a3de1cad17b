// Stand-in for ODP.NET's OracleConnection and OracleTransaction (Oracle.DataAccess.Client), which
// cannot be had here: each hands on to an Npgsql connection to the PostgreSQL 15 + orafce server
// that stubs/oracle-db prepares. The connection string is Npgsql's.
using System;
using System.Data;
using Npgsql;

namespace Oracle.DataAccess.Client
{
    /// <summary>
    /// Oracle 连接（替代品）
    /// </summary>
    public class OracleConnection : IDisposable
    {
        internal readonly NpgsqlConnection Npgsql;

        public OracleConnection(string connectionString)
        {
            Npgsql = new NpgsqlConnection(connectionString);
        }

        public ConnectionState State => Npgsql.State == ConnectionState.Open ? ConnectionState.Open : ConnectionState.Closed;

        public void Open()
        {
            Npgsql.Open();
        }

        public void Close()
        {
            Npgsql.Close();
        }

        public OracleTransaction BeginTransaction()
        {
            return new OracleTransaction(Npgsql.BeginTransaction());
        }

        public void Dispose()
        {
            Npgsql.Dispose();
        }
    }

    /// <summary>
    /// Oracle 事务（替代品）
    /// </summary>
    public class OracleTransaction
    {
        /// <summary>
        /// Not disposable in this stub, unlike ODP.NET's OracleTransaction, so it cannot sit in a
        /// using statement.
        /// </summary>
        internal readonly NpgsqlTransaction Npgsql;

        internal OracleTransaction(NpgsqlTransaction transaction)
        {
            Npgsql = transaction;
        }

        public void Commit()
        {
            Npgsql.Commit();
        }

        public void Rollback()
        {
            Npgsql.Rollback();
        }
    }
}

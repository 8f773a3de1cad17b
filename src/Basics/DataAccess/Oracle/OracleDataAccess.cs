/*
 * Runs SQL text, scalar queries, non-queries and stored procedures on one OracleConnection held
 * per instance, with every call building its command through CreateCommand. CreateCommand opens
 * the connection if it is not open, binds parameters by name and attaches the current transaction
 * field. OracleDBConnection adds plain Open and Close. OracleDBTransaction's Connect opens the
 * connection and begins a transaction, and commands built after that join it until Commit or
 * Rollback clears the field. Disconnect rolls back anything still uncommitted before it closes.
 */
using System.Data;
using Oracle.DataAccess.Client;

namespace Brisalin.IBOSS.PRD.Basics.DataAccess.Oracle
{
    /// <summary>
    /// Oracle 数据访问（连接与事务共用的查询）
    /// </summary>
    public abstract class OracleDBAccess
    {
        /// <summary>
        /// Shared by every command this instance builds; it is created closed in the constructor
        /// and opened on first use by CreateCommand.
        /// </summary>
        protected readonly OracleConnection connection;

        /// <summary>
        /// Null outside a transaction. Only OracleDBTransaction sets it (Connect) and clears it
        /// (Commit, Rollback), and CreateCommand copies it onto each new command.
        /// </summary>
        protected OracleTransaction transaction;

        protected OracleDBAccess(string connectionString)
        {
            connection = new OracleConnection(connectionString);
        }

        public ConnectionState ConnState
        {
            get { return connection.State; }
        }

        /// <summary>
        /// Each result set the SQL returns becomes one table of the DataSet. The command and
        /// adapter are disposed after Fill, but the connection CreateCommand opened stays open for
        /// later calls.
        /// </summary>
        public DataSet GetSqlResultToDs(string sql, IDataParameter[] parameters = null)
        {
            DataSet dataSet = new DataSet();
            using (OracleCommand command = CreateCommand(sql, parameters))
            using (OracleDataAdapter adapter = new OracleDataAdapter(command))
            {
                adapter.Fill(dataSet);
            }
            return dataSet;
        }

        public DataTable GetSqlResultToDt(string sql, IDataParameter[] parameters = null)
        {
            DataTable dataTable = new DataTable();
            using (OracleCommand command = CreateCommand(sql, parameters))
            using (OracleDataAdapter adapter = new OracleDataAdapter(command))
            {
                adapter.Fill(dataTable);
            }
            return dataTable;
        }

        /// <summary>
        /// ExecuteScalar gives the first column of the first row, or null when the query returns no
        /// rows.
        /// </summary>
        public object GetSqlResultToObj(string sql, IDataParameter[] parameters = null)
        {
            using (OracleCommand command = CreateCommand(sql, parameters))
            {
                return command.ExecuteScalar();
            }
        }

        public string GetSqlResultToStr(string sql, IDataParameter[] parameters = null)
        {
            object result = GetSqlResultToObj(sql, parameters);
            // A missing row gives null. A database NULL comes back as DBNull, whose ToString() is
            // the empty string, so the caller gets "" rather than null.
            return result == null ? null : result.ToString();
        }

        public int ExecuteNonQuery(string sql, IDataParameter[] parameters = null)
        {
            using (OracleCommand command = CreateCommand(sql, parameters))
            {
                return command.ExecuteNonQuery();
            }
        }

        public DataSet ExecStoredProcedure(string procedureName, IDataParameter[] parameters = null)
        {
            using (OracleCommand command = CreateCommand(procedureName, parameters))
            using (OracleDataAdapter adapter = new OracleDataAdapter(command))
            {
                // Setting the type after the adapter is built still takes effect, because the
                // adapter reads the command only when Fill runs; without it the procedure name
                // would run as SQL text.
                command.CommandType = CommandType.StoredProcedure;
                DataSet dataSet = new DataSet();
                adapter.Fill(dataSet);
                return dataSet;
            }
        }

        private OracleCommand CreateCommand(string sql, IDataParameter[] parameters)
        {
            // Any state other than Open leads to Open, so callers never have to open the
            // connection before a query.
            if (connection.State != ConnectionState.Open)
            {
                connection.Open();
            }
            OracleCommand command = new OracleCommand(sql, connection);
            // Parameters are matched to the :name placeholders in the SQL by name, so the order of
            // the array does not have to follow the SQL.
            command.BindByName = true;
            // Null unless a transaction is running, in which case the command joins it.
            command.Transaction = transaction;
            if (parameters != null)
            {
                foreach (IDataParameter parameter in parameters)
                {
                    // The explicit cast means every element must be an OracleParameter; any other
                    // IDataParameter throws InvalidCastException here.
                    command.Parameters.Add((OracleParameter)parameter);
                }
            }
            return command;
        }
    }

    /// <summary>
    /// Oracle 数据库连接
    /// </summary>
    public class OracleDBConnection : OracleDBAccess, IDBConnection
    {
        public OracleDBConnection(string connectionString)
            : base(connectionString)
        {
        }

        public void Open()
        {
            connection.Open();
        }

        public void Close()
        {
            connection.Close();
        }
    }

    /// <summary>
    /// Oracle 数据库事务
    /// </summary>
    public class OracleDBTransaction : OracleDBAccess, IDBTransaction
    {
        public OracleDBTransaction(string connectionString)
            : base(connectionString)
        {
        }

        /// <summary>
        /// Must be called before any query that is meant to be part of the transaction; queries run
        /// earlier have a null transaction and run outside it.
        /// </summary>
        public void Connect()
        {
            connection.Open();
            transaction = connection.BeginTransaction();
        }

        public void Commit()
        {
            // Needs a prior Connect. Unlike Rollback, there is no null check here.
            transaction.Commit();
            transaction = null;
        }

        public void Rollback()
        {
            if (transaction != null)
            {
                transaction.Rollback();
                transaction = null;
            }
        }

        public void Disconnect()
        {
            // When the connection is already closed this does nothing. Otherwise any uncommitted
            // transaction is rolled back first, so only work that was committed survives a
            // Disconnect.
            if (connection.State == ConnectionState.Open)
            {
                Rollback();
                connection.Close();
            }
        }
    }
}

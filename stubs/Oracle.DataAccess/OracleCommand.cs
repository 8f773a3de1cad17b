// Stand-in for ODP.NET's OracleCommand and OracleDataAdapter (Oracle.DataAccess.Client), which cannot
// be had here. The command text stays Oracle's: OracleSqlRewriter turns what PostgreSQL cannot read
// into its own form, and the command runs through Npgsql. Result column names come back upper-case,
// as Oracle gives them; a stored procedure is the PostgreSQL function of that name, each RefCursor
// output fetched into a table and other outputs set into the parameter's Value.
using System;
using System.Collections.Generic;
using System.Data;
using Npgsql;

namespace Oracle.DataAccess.Client
{
    /// <summary>
    /// Oracle 命令（替代品）
    /// </summary>
    public class OracleCommand : IDisposable
    {
        public OracleCommand(string cmdText, OracleConnection conn)
        {
            CommandText = cmdText;
            Connection = conn;
        }

        public string CommandText { get; set; }

        public CommandType CommandType { get; set; } = CommandType.Text;

        public OracleConnection Connection { get; set; }

        public OracleTransaction Transaction { get; set; }

        /// <summary>
        /// 按名称绑定（替代品总是按名称绑定）
        /// </summary>
        public bool BindByName { get; set; }

        /// <summary>
        /// The parameters are a List&lt;OracleParameter&gt; here, where ODP.NET exposes an
        /// OracleParameterCollection.
        /// </summary>
        public List<OracleParameter> Parameters { get; } = new List<OracleParameter>();

        public int ExecuteNonQuery()
        {
            using (NpgsqlCommand command = CreateTextCommand())
            {
                return command.ExecuteNonQuery();
            }
        }

        public object ExecuteScalar()
        {
            using (NpgsqlCommand command = CreateTextCommand())
            {
                return command.ExecuteScalar();
            }
        }

        /// <summary>
        /// This does nothing in the stub, whereas ODP.NET's OracleCommand.Dispose releases the
        /// command's resources.
        /// </summary>
        public void Dispose()
        {
        }

        internal NpgsqlCommand CreateTextCommand()
        {
            NpgsqlCommand command = new NpgsqlCommand(null, Connection.Npgsql, Transaction?.Npgsql);
            // Parameters are always bound by name and BindByName is never read, whereas ODP.NET
            // binds by position unless BindByName is true.
            command.CommandText = OracleSqlRewriter.Bind(OracleSqlRewriter.Rewrite(CommandText), Parameters, command.Parameters);
            return command;
        }

        /// <summary>
        /// 执行存储过程：游标输出各成一表，其它输出写回参数
        /// </summary>
        internal void ExecuteProcedure(DataSet dataSet)
        {
            NpgsqlTransaction ownTransaction = Transaction == null ? Connection.Npgsql.BeginTransaction() : null;
            try
            {
                NpgsqlTransaction transaction = Transaction?.Npgsql ?? ownTransaction;
                Dictionary<string, object> outputs = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                using (NpgsqlCommand command = new NpgsqlCommand(null, Connection.Npgsql, transaction))
                {
                    command.CommandText = "SELECT * FROM " + CommandText + "(" + OracleSqlRewriter.BindNamedArguments(Parameters, command.Parameters) + ")";
                    using (NpgsqlDataReader reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            for (int i = 0; i < reader.FieldCount; i++)
                            {
                                outputs[reader.GetName(i)] = reader.GetValue(i);
                            }
                        }
                    }
                }
                foreach (OracleParameter parameter in Parameters)
                {
                    if (parameter.Direction == ParameterDirection.Input)
                    {
                        continue;
                    }
                    object value;
                    outputs.TryGetValue(parameter.ParameterName.TrimStart(':'), out value);
                    if (parameter.OracleDbType == OracleDbType.RefCursor)
                    {
                        DataTable table = new DataTable(dataSet.Tables.Count == 0 ? "Table" : "Table" + dataSet.Tables.Count);
                        using (NpgsqlCommand fetch = new NpgsqlCommand("FETCH ALL FROM \"" + value + "\"", Connection.Npgsql, transaction))
                        using (NpgsqlDataReader reader = fetch.ExecuteReader())
                        {
                            OracleDataAdapter.Load(reader, table);
                        }
                        dataSet.Tables.Add(table);
                    }
                    else
                    {
                        parameter.Value = value;
                    }
                }
                ownTransaction?.Commit();
            }
            finally
            {
                ownTransaction?.Dispose();
            }
        }
    }

    /// <summary>
    /// Oracle 数据适配器（替代品）
    /// </summary>
    public class OracleDataAdapter : IDisposable
    {
        private readonly OracleCommand selectCommand;

        public OracleDataAdapter(OracleCommand selectCommand)
        {
            this.selectCommand = selectCommand;
        }

        public void Dispose()
        {
        }

        public int Fill(DataSet dataSet)
        {
            if (selectCommand.CommandType == CommandType.StoredProcedure)
            {
                selectCommand.ExecuteProcedure(dataSet);
                // Returns 0 for a stored procedure, whereas ADO.NET's DbDataAdapter.Fill returns
                // the number of rows added.
                return 0;
            }
            DataTable table = new DataTable("Table");
            int count = Fill(table);
            dataSet.Tables.Add(table);
            return count;
        }

        public int Fill(DataTable dataTable)
        {
            using (NpgsqlCommand command = selectCommand.CreateTextCommand())
            using (NpgsqlDataReader reader = command.ExecuteReader())
            {
                return Load(reader, dataTable);
            }
        }

        /// <summary>
        /// 读入结果，列名大写（同名列加序号）
        /// </summary>
        internal static int Load(NpgsqlDataReader reader, DataTable dataTable)
        {
            for (int i = 0; i < reader.FieldCount; i++)
            {
                string name = reader.GetName(i).ToUpperInvariant();
                for (int n = 1; dataTable.Columns.Contains(name); n++)
                {
                    name = reader.GetName(i).ToUpperInvariant() + n;
                }
                dataTable.Columns.Add(name, reader.GetFieldType(i));
            }
            object[] values = new object[reader.FieldCount];
            while (reader.Read())
            {
                reader.GetValues(values);
                dataTable.Rows.Add(values);
            }
            return dataTable.Rows.Count;
        }
    }
}

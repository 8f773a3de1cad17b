/*
 * Test helper that wipes a PostgreSQL database and reloads seed SQL so each test starts from known
 * data. It also runs ad hoc SQL, reads single values and flattens DataTable rows into comparable
 * strings. Seed must run before the code under test, because it also sets the DataManager
 * connection.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using Brisalin.IBOSS.PRD.Basics.DataAccess;
using Brisalin.IBOSS.PRD.Service.DataModels;
using Npgsql;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PDAModuleLogic.Tests
{
    /// <summary>
    /// 测试数据库：清空后载入 Seed/ 下的数据（stubs/oracle-db/setup.sh 准备的数据库）
    /// </summary>
    public static class TestDatabase
    {
        /// <summary>
        /// An environment variable overrides the local default, so tests can target another server.
        /// </summary>
        public static readonly string ConnectionString = Environment.GetEnvironmentVariable("PRD_CONNECTION_STRING")
            ?? "Host=localhost;Database=ibossprd;Username=prd;Password=prd";

        /// <summary>
        /// Truncates every table in the public schema, resetting identities, then restarts each
        /// public sequence so generated IDs repeat between runs.
        /// </summary>
        private const string Reset = @"DO $$
DECLARE r record;
BEGIN
    EXECUTE (SELECT 'TRUNCATE ' || string_agg(tablename, ', ') || ' RESTART IDENTITY' FROM pg_tables WHERE schemaname = 'public');
    FOR r IN SELECT sequencename FROM pg_sequences WHERE schemaname = 'public' LOOP
        EXECUTE 'ALTER SEQUENCE ' || r.sequencename || ' RESTART';
    END LOOP;
END $$;";

        /// <summary>
        /// 载入 base.sql 与给出的数据文件
        /// </summary>
        public static void Seed(params string[] files)
        {
            // Sets DataManager to the same database these helpers use.
            DataManager.ConnectionString = ConnectionString;
            // Order matters: the wipe, then base.sql, then the given files in order, so later
            // files can build on earlier rows.
            Execute(Reset);
            Execute(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Seed", "base.sql")));
            foreach (string file in files)
            {
                Execute(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Seed", file)));
            }
        }

        /// <summary>
        /// Each call opens and disposes its own connection, so calls share no transaction.
        /// </summary>
        public static void Execute(string sql)
        {
            using (NpgsqlConnection connection = new NpgsqlConnection(ConnectionString))
            using (NpgsqlCommand command = new NpgsqlCommand(sql, connection))
            {
                connection.Open();
                command.ExecuteNonQuery();
            }
        }

        public static object Scalar(string sql)
        {
            using (NpgsqlConnection connection = new NpgsqlConnection(ConnectionString))
            using (NpgsqlCommand command = new NpgsqlCommand(sql, connection))
            {
                connection.Open();
                // Returns the first column of the first row.
                return command.ExecuteScalar();
            }
        }

        /// <summary>
        /// 各行给出的列值（去掉首尾空白，以 | 连接）
        /// </summary>
        public static string[] Rows(DataTable table, params string[] columns)
        {
            // For example, columns "A","B" with values " x " and "y" give "x|y"; DBNull becomes an
            // empty string.
            return table.Rows.Cast<DataRow>().Select(r => string.Join("|", columns.Select(c => r[c].ToString().Trim()))).ToArray();
        }

        /// <summary>
        /// 帐套 1 的用户
        /// </summary>
        public static SUserInfo User(int userID, string userCode)
        {
            return new SUserInfo { AccountID = 1, UserID = userID, UserCode = userCode };
        }
    }
}

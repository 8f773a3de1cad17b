/*
 * Builds an SUserInfo straight from three command-line arguments, without calling DoLogin, and
 * sets DataManager.ConnectionString first, because the data-access factory reads the connection
 * string from there. It then asks PDAModuleLogic for the user's functions and production-line menu
 * and prints each result as a tab-separated table.
 */
using System;
using System.Data;
using Brisalin.IBOSS.PRD.Basics.DataAccess;
using Brisalin.IBOSS.PRD.Service.DataModels;
using Brisalin.IBOSS.PRD.Service.PDAModuleLogic;

namespace Example
{
    /// <summary>
    /// 示例：打印用户的 PDA 功能与生产线菜单（参数：帐套ID 用户ID 用户编码）
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // A wrong argument count prints the usage text to standard error and exits with code
            // 2; a normal run returns 0.
            if (args.Length != 3)
            {
                Console.Error.WriteLine("usage: dotnet run --project example -- <accountID> <userID> <userCode>");
                return 2;
            }
            // If PRD_CONNECTION_STRING is not set, the local default after ?? is used.
            DataManager.ConnectionString = Environment.GetEnvironmentVariable("PRD_CONNECTION_STRING")
                ?? "Host=localhost;Database=ibossprd;Username=prd;Password=prd";
            // int.Parse throws FormatException for a non-numeric account or user ID, which ends
            // the program before any query runs.
            SUserInfo user = new SUserInfo { AccountID = int.Parse(args[0]), UserID = int.Parse(args[1]), UserCode = args[2] };

            DataSet functions = PDAModuleLogic.GetUserAllFunction(user);
            // Only the first table of the DataSet is printed; a null DataSet is passed on as a
            // null table, which prints (null).
            Print("GetUserAllFunction", functions == null ? null : functions.Tables[0]);
            Print("GetProductionLineMenu", PDAModuleLogic.GetProductionLineMenu(user));
            return 0;
        }

        private static void Print(string title, DataTable table)
        {
            Console.WriteLine("== " + title);
            if (table == null)
            {
                Console.WriteLine("(null)");
                return;
            }
            // The header line lists column names, each followed by a tab, then each row is printed
            // on its own line with values joined by tabs; a DBNull value prints as empty text.
            foreach (DataColumn column in table.Columns)
            {
                Console.Write(column.ColumnName + "\t");
            }
            Console.WriteLine();
            foreach (DataRow row in table.Rows)
            {
                Console.WriteLine(string.Join("\t", row.ItemArray));
            }
        }
    }
}

// Part of the stand-in for ODP.NET (Oracle.DataAccess.Client), which cannot be had here: turns the
// Oracle SQL that PostgreSQL cannot read into its form (stubs/oracle-db/compat.sql does the rest on
// the server) and binds Oracle's :name parameters by name as PostgreSQL's positional $n ones.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Npgsql;
using NpgsqlTypes;

namespace Oracle.DataAccess.Client
{
    internal static class OracleSqlRewriter
    {
        private const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.Singleline;

        /// <summary>
        /// Oracle 专有写法改为 PostgreSQL 写法
        /// </summary>
        internal static string Rewrite(string sql)
        {
            // ODP.NET hands command text to Oracle unchanged; here Oracle-only syntax is first
            // rewritten for PostgreSQL. For example, SEQ_A.NEXTVAL becomes nextval('SEQ_A') and a
            // bare SYSDATE becomes sysdate().
            sql = Regex.Replace(sql, @"\b(\w+)\.NEXTVAL\b", "nextval('$1')", Options);
            sql = Regex.Replace(sql, @"\bSYSDATE\b(?!\s*\()", "sysdate()", Options);
            sql = Regex.Replace(sql, @"\bGROUPING_ID\s*\(", "GROUPING(", Options);
            sql = Regex.Replace(sql, @"^(\s*)DELETE\s+(?!FROM\b)", "$1DELETE FROM ", Options);
            sql = Regex.Replace(sql, @"^\s*(BEGIN\b.*\bEND);\s*$", "DO $$$$ $1 $$$$", Options);
            sql = Regex.Replace(sql, @"\s+AND\s+ROWNUM\s*=\s*1\s*\)", " LIMIT 1)", Options);
            return AliasFromSubqueries(UnqualifyUpdateTargets(HideEmptyGrandTotals(sql)));
        }

        /// <summary>
        /// Oracle 的 GROUP BY 无输入行时不返回行（含 ROLLUP/CUBE/GROUPING SETS 的总计行），PostgreSQL 返回总计行
        /// </summary>
        private static string HideEmptyGrandTotals(string sql)
        {
            // ODP.NET leaves grouping to Oracle. Here HAVING count(*) > 0 is added after each
            // ROLLUP, CUBE or GROUPING SETS list unless HAVING or a comma follows, so GROUP BY
            // ROLLUP(a) becomes GROUP BY ROLLUP(a) HAVING count(*) > 0.
            MatchCollection groups = Regex.Matches(sql, @"\bGROUP\s+BY\s+(ROLLUP|CUBE|GROUPING\s+SETS)\s*\(", Options);
            for (int m = groups.Count - 1; m >= 0; m--)
            {
                int close = ClosingParenthesis(sql, groups[m].Index + groups[m].Length - 1);
                if (close > 0 && !Regex.IsMatch(sql.Substring(close + 1), @"^\s*(HAVING\b|,)", Options))
                {
                    sql = sql.Insert(close + 1, " HAVING count(*) > 0");
                }
            }
            return sql;
        }

        /// <summary>
        /// UPDATE table alias SET alias.col = … 改为 SET col = …（PostgreSQL 的 SET 列不带别名）
        /// </summary>
        private static string UnqualifyUpdateTargets(string sql)
        {
            Match update = Regex.Match(sql, @"^\s*UPDATE\s+\w+\s+(?!SET\b)(\w+)\s+SET\b(.*?)(\bWHERE\b|$)", Options);
            if (!update.Success)
            {
                return sql;
            }
            Group set = update.Groups[2];
            string targets = Regex.Replace(set.Value, @"\b" + update.Groups[1].Value + @"\.(\w+)(?=\s*=)", "$1", Options);
            return sql.Substring(0, set.Index) + targets + sql.Substring(set.Index + set.Length);
        }

        /// <summary>
        /// 无别名的 FROM 子查询加别名（PostgreSQL 15 要求）
        /// </summary>
        private static string AliasFromSubqueries(string sql)
        {
            MatchCollection froms = Regex.Matches(sql, @"\bFROM\s*\(", Options);
            for (int m = froms.Count - 1; m >= 0; m--)
            {
                int close = ClosingParenthesis(sql, froms[m].Index + froms[m].Length - 1);
                if (close > 0 && Regex.IsMatch(sql.Substring(close + 1), @"^\s*($|\)|WHERE\b|GROUP\b|ORDER\b|UNION\b)", Options))
                {
                    sql = sql.Insert(close + 1, " subquery" + m);
                }
            }
            return sql;
        }

        /// <summary>
        /// open 处左括号对应的右括号位置（跳过字符串），没有时为 -1
        /// </summary>
        private static int ClosingParenthesis(string sql, int open)
        {
            int depth = 0;
            for (int i = open; i < sql.Length; i++)
            {
                if (sql[i] == '\'')
                {
                    i = sql.IndexOf('\'', i + 1);
                }
                else if (sql[i] == '(')
                {
                    depth++;
                }
                else if (sql[i] == ')' && --depth == 0)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// :name 按名称（不分大小写，同名取第一个）绑定为 $n
        /// </summary>
        internal static string Bind(string sql, List<OracleParameter> parameters, NpgsqlParameterCollection target)
        {
            StringBuilder result = new StringBuilder();
            Dictionary<string, int> positions = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < sql.Length; i++)
            {
                char c = sql[i];
                int end = i + 1;
                if (c == '\'' || c == '"')
                {
                    end = sql.IndexOf(c, i + 1) + 1;
                }
                else if (c == '-' && end < sql.Length && sql[end] == '-')
                {
                    end = sql.IndexOf('\n', i);
                }
                else if (c == '/' && end < sql.Length && sql[end] == '*')
                {
                    end = sql.IndexOf("*/", i, StringComparison.Ordinal) + 2;
                }
                else if (c == ':' && end < sql.Length && sql[end] == ':')
                {
                    end++;
                }
                else if (c == ':' && end < sql.Length && (char.IsLetter(sql[end]) || sql[end] == '_'))
                {
                    while (end < sql.Length && (char.IsLetterOrDigit(sql[end]) || sql[end] == '_'))
                    {
                        end++;
                    }
                    string name = sql.Substring(i + 1, end - i - 1);
                    int position;
                    if (!positions.TryGetValue(name, out position))
                    {
                        // Markers are matched to parameters by name, ignoring case and a leading
                        // colon, and a repeated name reuses its first $n. ODP.NET's OracleCommand
                        // binds by position unless BindByName is true.
                        OracleParameter parameter = parameters.Find(p => string.Equals(p.ParameterName.TrimStart(':'), name, StringComparison.OrdinalIgnoreCase));
                        if (parameter == null)
                        {
                            // An unbound name throws InvalidOperationException here, where ODP.NET
                            // raises OracleException.
                            throw new InvalidOperationException("ORA-01008: not all variables bound (:" + name + ")");
                        }
                        target.Add(ToNpgsql(parameter));
                        position = target.Count;
                        positions.Add(name, position);
                    }
                    result.Append('$').Append(position);
                    i = end - 1;
                    continue;
                }
                if (end <= i)
                {
                    end = sql.Length;
                }
                result.Append(sql, i, end - i);
                i = end - 1;
            }
            string text = result.ToString();
            foreach (int position in positions.Values)
            {
                // 无类型参数第一次出现在 IS NULL 中时，PostgreSQL 无法推断类型
                Match first = Regex.Match(text, @"\$" + position + @"(?!\d)");
                if (target[position - 1].NpgsqlDbType == NpgsqlDbType.Unknown
                    && Regex.IsMatch(text.Substring(first.Index + first.Length), @"^\s+IS\s+(NOT\s+)?NULL\b", Options))
                {
                    text = text.Insert(first.Index + first.Length, "::text");
                }
            }
            return text;
        }

        /// <summary>
        /// 存储过程的输入参数按名称传入（name => $n）
        /// </summary>
        internal static string BindNamedArguments(List<OracleParameter> parameters, NpgsqlParameterCollection target)
        {
            List<string> arguments = new List<string>();
            foreach (OracleParameter parameter in parameters)
            {
                if (parameter.Direction == ParameterDirection.Input)
                {
                    target.Add(ToNpgsql(parameter));
                    arguments.Add(parameter.ParameterName.TrimStart(':') + " => $" + target.Count);
                }
            }
            return string.Join(", ", arguments);
        }

        /// <summary>
        /// 值按 Oracle 的规则转换：字符串不定类型由服务器推断，空串即 NULL
        /// </summary>
        private static NpgsqlParameter ToNpgsql(OracleParameter parameter)
        {
            object value = parameter.Value;
            NpgsqlParameter result = new NpgsqlParameter();
            switch (parameter.OracleDbType)
            {
                case OracleDbType.Int32:
                    result.NpgsqlDbType = NpgsqlDbType.Integer;
                    break;
                case OracleDbType.Decimal:
                    result.NpgsqlDbType = NpgsqlDbType.Numeric;
                    break;
                case OracleDbType.Date:
                    result.NpgsqlDbType = NpgsqlDbType.Timestamp;
                    break;
                case null:
                    if (value is DateTime)
                    {
                        goto case OracleDbType.Date;
                    }
                    if (value != null && !(value is string))
                    {
                        result.Value = value;
                        return result;
                    }
                    goto default;
                default:
                    result.NpgsqlDbType = NpgsqlDbType.Unknown;
                    break;
            }
            if (value == null || value == DBNull.Value || value as string == "")
            {
                result.Value = DBNull.Value;
            }
            else if (result.NpgsqlDbType == NpgsqlDbType.Integer)
            {
                result.Value = Convert.ToInt32(value, CultureInfo.InvariantCulture);
            }
            else if (result.NpgsqlDbType == NpgsqlDbType.Numeric)
            {
                result.Value = Convert.ToDecimal(value, CultureInfo.InvariantCulture);
            }
            else if (result.NpgsqlDbType == NpgsqlDbType.Timestamp)
            {
                result.Value = DateTime.SpecifyKind(Convert.ToDateTime(value, CultureInfo.InvariantCulture), DateTimeKind.Unspecified);
            }
            else
            {
                result.Value = Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            return result;
        }
    }
}

// Part of the stand-in for Oracle's ODP.NET driver: turns the Oracle SQL that the Ekyc library
// sends into SQL that PostgreSQL 15 + orafce runs. Only the syntax the library's own SQL uses and
// PostgreSQL lacks is translated; orafce gives the Oracle functions (nvl, decode, add_months ...).
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Text.RegularExpressions;

namespace Oracle.ManagedDataAccess.Client
{
    internal static class OracleSql
    {
        private static readonly Regex Placeholder = new Regex(@"(?<![:\w]):(\w+)", RegexOptions.Compiled);
        private static readonly Regex Sysdate = new Regex(@"\bsysdate\b(?!\s*\()", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private static readonly Regex Sequence = new Regex(@"\b(\w+)\.(nextval|currval)\b", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// Translates one statement and numbers its placeholders $1, $2 ... in the order of 'used'.
        /// </summary>
        public static string Translate(string sql, CommandType type, IList<OracleParameter> parameters, bool bindByName, out List<OracleParameter> used)
        {
            var bound = new List<OracleParameter>();
            int occurrence = 0;
            string text = MapCode(sql.Trim(), code =>
            {
                code = Sysdate.Replace(code, "sysdate()");
                code = Sequence.Replace(code, m => m.Groups[2].Value.ToLowerInvariant() + "('" + m.Groups[1].Value + "')");
                return Placeholder.Replace(code, m =>
                {
                    // by name, a name used twice is one value (one $n, as GROUP BY matches it)
                    OracleParameter p = Find(parameters, m.Groups[1].Value, bindByName, occurrence++);
                    int index = bindByName ? bound.IndexOf(p) : -1;
                    if (index < 0)
                    {
                        bound.Add(p);
                        index = bound.Count - 1;
                    }
                    return "$" + (index + 1);
                });
            });
            used = bound;
            return text;
        }

        private static OracleParameter Find(IList<OracleParameter> parameters, string name, bool bindByName, int occurrence)
        {
            if (!bindByName && occurrence < parameters.Count)
                return parameters[occurrence];
            foreach (OracleParameter p in parameters)
                if (string.Equals(p.BindName, name, StringComparison.OrdinalIgnoreCase))
                    return p;
            throw new OracleException("ORA-01008: not all variables bound (:" + name + ")", null);
        }

        /// <summary>Applies 'map' to the code between string literals, quoted names and comments; '' becomes NULL.</summary>
        internal static string MapCode(string sql, Func<string, string> map)
        {
            var result = new StringBuilder();
            var code = new StringBuilder();
            int i = 0;
            while (i < sql.Length)
            {
                char c = sql[i];
                int end = -1;
                if (c == '\'' || c == '"')
                {
                    end = i + 1;
                    while (end < sql.Length && !(sql[end] == c && (end + 1 >= sql.Length || sql[end + 1] != c)))
                        end += sql[end] == c ? 2 : 1;
                    end = Math.Min(end + 1, sql.Length);
                }
                else if (c == '-' && i + 1 < sql.Length && sql[i + 1] == '-')
                {
                    end = sql.IndexOf('\n', i);
                    end = end < 0 ? sql.Length : end;
                }
                else if (c == '/' && i + 1 < sql.Length && sql[i + 1] == '*')
                {
                    end = sql.IndexOf("*/", i + 2, StringComparison.Ordinal);
                    end = end < 0 ? sql.Length : end + 2;
                }

                if (end < 0)
                {
                    code.Append(c);
                    i++;
                    continue;
                }
                result.Append(map(code.ToString()));
                code.Clear();
                // Oracle's '' is NULL
                result.Append(end - i == 2 && c == '\'' ? "NULL" : sql.Substring(i, end - i));
                i = end;
            }
            result.Append(map(code.ToString()));
            return result.ToString();
        }
    }
}

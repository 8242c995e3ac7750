// Part of the stand-in for Oracle's ODP.NET driver: turns the Oracle SQL that the Ekyc library
// sends into SQL that PostgreSQL 15 + orafce runs. Only the syntax the library's own SQL uses and
// PostgreSQL lacks is translated; orafce gives the Oracle functions (nvl, decode, add_months ...).
using System;
using System.Collections.Generic;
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
        /// <remarks>'repeated' holds the parameters bound in more than one place.</remarks>
        public static string Translate(string sql, IList<OracleParameter> parameters, bool bindByName, out List<OracleParameter> used, out HashSet<OracleParameter> repeated)
        {
            var again = new HashSet<OracleParameter>();
            var bound = new List<OracleParameter>();
            int occurrence = 0;
            // ODP.NET sends command text to Oracle unchanged; here it first passes through these
            // rewrites, Call innermost, and then the map below changes only code outside literals,
            // quoted names and comments.
            string text = MapCode(JsonTable(Listagg(Aliases(Rownum(OuterJoins(Call(sql.Trim())))))), code =>
            {
                code = Sysdate.Replace(code, "sysdate()");
                // Any ROWNUM not already turned into LIMIT becomes the window call row_number()
                // over (); PostgreSQL accepts that only where window functions are allowed, so in
                // a WHERE clause it fails where Oracle accepts ROWNUM.
                code = RownumColumn.Replace(code, "row_number() over ()");
                code = Sequence.Replace(code, m => m.Groups[2].Value.ToLowerInvariant() + "('" + m.Groups[1].Value + "')");
                return Placeholder.Replace(code, m =>
                {
                    // by name, a name used twice is one value (one $n, as GROUP BY matches it)
                    OracleParameter p = Find(parameters, m.Groups[1].Value, bindByName, occurrence++);
                    int index = bindByName ? bound.IndexOf(p) : -1;
                    if (index >= 0)
                        again.Add(p);
                    if (index < 0)
                    {
                        bound.Add(p);
                        index = bound.Count - 1;
                    }
                    return "$" + (index + 1);
                });
            });
            used = bound;
            repeated = again;
            return text;
        }

        private static OracleParameter Find(IList<OracleParameter> parameters, string name, bool bindByName, int occurrence)
        {
            // By position, the n-th placeholder takes the n-th parameter; only when placeholders
            // outnumber parameters is a match by name tried, where ODP.NET would raise ORA-01008.
            if (!bindByName && occurrence < parameters.Count)
                return parameters[occurrence];
            foreach (OracleParameter p in parameters)
                if (string.Equals(p.BindName, name, StringComparison.OrdinalIgnoreCase))
                    return p;
            throw new OracleException("ORA-01008: not all variables bound (:" + name + ")", null);
        }

        private static readonly Regex RownumColumn = new Regex(@"\brownum\b", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private static readonly Regex PlsqlBlock = new Regex(@"^(declare\b.*?)?\bbegin\b(.*)\bend\s*;?$", RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.Compiled);
        private static readonly Regex ProcedureCall = new Regex(@"^(?!(insert|update|delete|select|merge|with)\b)[\w.]+\s*\(.*\)$", RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.Compiled);

        /// <summary>
        /// A PL/SQL block of one statement, "[declare ...] begin s; end;", becomes that statement
        /// (its declarations unused); a procedure call becomes CALL p(...).
        /// </summary>
        internal static string Call(string sql)
        {
            Match block = PlsqlBlock.Match(Mask(sql));
            if (!block.Success)
                return sql;
            // Only the body between begin and end is kept, so declared variables are lost and a
            // body of several statements goes on as one text; Oracle runs the whole block.
            string body = sql.Substring(block.Groups[2].Index, block.Groups[2].Length).Trim().TrimEnd(';').Trim();
            return ProcedureCall.IsMatch(body) ? "CALL " + body : body;
        }

        private static readonly Regex JsonTableCall = new Regex(@"\bjson_table\s*\(", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private static readonly Regex JsonColumn = new Regex(@"^(\w+)\s+path\s+'([^']*)'$", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private static readonly Regex JsonNested = new Regex(@"^nested\s+path\s+'([^']*)'\s+columns\s*\((.*)\)$", RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.Compiled);

        /// <summary>
        /// JSON_TABLE(doc, 'path' COLUMNS (c PATH 'p', ..., NESTED PATH 'n' COLUMNS (...))) becomes a LATERAL
        /// subquery over jsonb_path_query, the nested rows outer-joined as Oracle does.
        /// </summary>
        internal static string JsonTable(string sql)
        {
            Match m;
            while ((m = JsonTableCall.Match(Mask(sql))).Success)
            {
                string masked = Mask(sql);
                int open = m.Index + m.Length - 1, close = Close(masked, open);
                string inner = sql.Substring(open + 1, close - open - 1);
                List<string> parts = Split(inner, Mask(inner), 0, inner.Length, ",");
                string document = parts[0].Trim();
                string rest = string.Join(",", parts.GetRange(1, parts.Count - 1)).Trim();
                int pathEnd = rest.IndexOf('\'', 1);
                string path = rest.Substring(1, pathEnd - 1);
                string columns = rest.Substring(rest.IndexOf('(', pathEnd) + 1);
                columns = columns.Substring(0, columns.LastIndexOf(')'));

                var select = new List<string>();
                string joins = string.Empty;
                foreach (string column in Split(columns, Mask(columns), 0, columns.Length, ","))
                {
                    Match nested = JsonNested.Match(column.Trim());
                    if (nested.Success)
                    {
                        // Each NESTED PATH replaces the previous join, so only the last one is
                        // kept, while Oracle's JSON_TABLE allows several.
                        joins = " LEFT JOIN LATERAL jsonb_path_query(jt0.j, '" + nested.Groups[1].Value + "') AS jt1(j) ON true";
                        foreach (string inside in Split(nested.Groups[2].Value, Mask(nested.Groups[2].Value), 0, nested.Groups[2].Value.Length, ","))
                            select.Add(JsonColumnExpression("jt1", inside));
                    }
                    else
                        select.Add(JsonColumnExpression("jt0", column));
                }
                sql = sql.Substring(0, m.Index) + "LATERAL (SELECT " + string.Join(", ", select) + " FROM jsonb_path_query((" + document + ")::jsonb, '"
                    + path + "') AS jt0(j)" + joins + ")" + sql.Substring(close + 1);
            }
            return sql;
        }

        private static string JsonColumnExpression(string source, string column)
        {
            Match c = JsonColumn.Match(column.Trim());
            return "jsonb_path_query_first(" + source + ".j, '" + c.Groups[2].Value + "') #>> '{}' AS " + c.Groups[1].Value;
        }

        private static readonly Regex RownumLimit = new Regex(@"\bwhere\s+rownum\s*(<=|=|<)\s*(\d+)\s*$", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private static readonly Regex ClauseEnd = new Regex(@"\b(group\s+by|order\s+by|having|union|minus|intersect|fetch\s+first)\b", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private static readonly Regex OptionalSide = new Regex(@"(\w+)\s*\.\s*\w+\s*\(\+\)", RegexOptions.Compiled);

        private static readonly Regex FromSubquery = new Regex(@"\b(from|join)\s*\(\s*(select|with)\b", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private static readonly Regex NoAlias = new Regex(@"^\s*($|[),]|(where|group|order|union|minus|intersect|having|left|right|inner|full|cross|join|fetch|limit)\b)", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        private static readonly Regex ListaggCall = new Regex(@"\blistagg\s*\(", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private static readonly Regex WithinGroup = new Regex(@"^\s*within\s+group\s*\(", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>LISTAGG(a, sep) WITHIN GROUP (ORDER BY b) becomes string_agg(a, sep ORDER BY b).</summary>
        internal static string Listagg(string sql)
        {
            for (Match m = ListaggCall.Match(Mask(sql)); m.Success; m = ListaggCall.Match(Mask(sql), m.Index + 1))
            {
                string masked = Mask(sql);
                int args = Close(masked, m.Index + m.Length - 1);
                Match within = WithinGroup.Match(masked.Substring(args + 1));
                if (!within.Success)
                    continue;
                int groupOpen = args + 1 + within.Length - 1, groupClose = Close(masked, groupOpen);
                string order = sql.Substring(groupOpen + 1, groupClose - groupOpen - 1);
                sql = sql.Substring(0, m.Index) + "string_agg(" + sql.Substring(m.Index + m.Length, args - m.Index - m.Length)
                    + " " + order.Trim() + ")" + sql.Substring(groupClose + 1);
            }
            return sql;
        }

        /// <summary>The position of the ')' that closes the '(' at 'open'.</summary>
        private static int Close(string masked, int open)
        {
            int depth = 0;
            for (int i = open; i < masked.Length; i++)
            {
                if (masked[i] == '(') depth++;
                else if (masked[i] == ')' && --depth == 0) return i;
            }
            return masked.Length - 1;
        }

        /// <summary>A subquery in FROM needs an alias in PostgreSQL 15; Oracle's may have none.</summary>
        internal static string Aliases(string sql)
        {
            int count = 0;
            for (Match m = FromSubquery.Match(Mask(sql)); m.Success; m = FromSubquery.Match(Mask(sql), m.Index + 1))
            {
                string masked = Mask(sql);
                int open = masked.IndexOf('(', m.Index), depth = 0, close = -1;
                for (int i = open; i < masked.Length && close < 0; i++)
                {
                    if (masked[i] == '(') depth++;
                    else if (masked[i] == ')' && --depth == 0) close = i;
                }
                if (close > 0 && NoAlias.IsMatch(masked.Substring(close + 1)))
                    sql = sql.Insert(close + 1, " sq" + ++count);
            }
            return sql;
        }

        /// <summary>"... WHERE ROWNUM &lt;= n" that closes a statement becomes LIMIT n.</summary>
        internal static string Rownum(string sql)
        {
            Match m = RownumLimit.Match(Mask(sql));
            if (!m.Success)
                return sql;
            // Only a trailing WHERE ROWNUM op n with no other condition becomes a limit: ROWNUM <
            // 5 gives LIMIT 4, ROWNUM <= 5 and ROWNUM = 5 give LIMIT 5, though in Oracle ROWNUM =
            // 5 returns no rows.
            int limit = int.Parse(m.Groups[2].Value) - (m.Groups[1].Value == "<" ? 1 : 0);
            return sql.Substring(0, m.Index) + "LIMIT " + limit;
        }

        /// <summary>
        /// Oracle's old outer joins: in a block "FROM a, b, c WHERE a.x = b.y(+) AND ...", each table
        /// marked (+) becomes "LEFT JOIN b ON a.x = b.y" after the others, with its conditions.
        /// </summary>
        internal static string OuterJoins(string sql)
        {
            int plus;
            while ((plus = Mask(sql).IndexOf("(+)", StringComparison.Ordinal)) >= 0)
            {
                string masked = Mask(sql);
                // the block is the innermost subquery "(SELECT ...)" around the (+), else the statement
                int start = 0, end = masked.Length, depth = 0;
                for (int i = plus - 1; i >= 0; i--)
                {
                    if (masked[i] == ')') depth++;
                    else if (masked[i] == '(' && depth-- == 0)
                    {
                        depth = 0;
                        if (Regex.IsMatch(masked.Substring(i + 1), @"^\s*select\b", RegexOptions.IgnoreCase))
                        {
                            start = i + 1;
                            end = Close(masked, i);
                            break;
                        }
                    }
                }

                int from = TopLevel(masked, start, end, new Regex(@"\bfrom\b", RegexOptions.IgnoreCase));
                int where = TopLevel(masked, from, end, new Regex(@"\bwhere\b", RegexOptions.IgnoreCase));
                int whereEnd = TopLevel(masked, where, end, ClauseEnd);
                if (whereEnd < 0) whereEnd = end;

                var required = new List<string>();
                var optional = new List<KeyValuePair<string, List<string>>>();
                foreach (string item in Split(sql, masked, from + 4, where, ","))
                    required.Add(item.Trim());

                var conditions = new List<string>();
                foreach (string condition in Split(sql, masked, where + 5, whereEnd, "and"))
                {
                    Match side = OptionalSide.Match(Mask(condition));
                    if (!side.Success)
                    {
                        conditions.Add(condition.Trim());
                        continue;
                    }
                    string alias = side.Groups[1].Value;
                    string item = required.Find(x => string.Equals(Alias(x), alias, StringComparison.OrdinalIgnoreCase));
                    var join = optional.Find(x => string.Equals(Alias(x.Key), alias, StringComparison.OrdinalIgnoreCase));
                    if (join.Key == null)
                    {
                        join = new KeyValuePair<string, List<string>>(item, new List<string>());
                        optional.Add(join);
                        required.Remove(item);
                    }
                    // Each condition with a (+) column goes, (+) removed, into the ON clause of
                    // that table's LEFT JOIN; the other conditions stay in WHERE, or 1 = 1 when
                    // none is left.
                    join.Value.Add(condition.Replace("(+)", "").Trim());
                }

                // Tables without (+) become a CROSS JOIN chain and each (+) table is LEFT JOINed
                // after all of them, so the FROM order can differ from the written one.
                var text = new StringBuilder(" FROM ").Append(string.Join(" CROSS JOIN ", required));
                foreach (var join in optional)
                    text.Append(" LEFT JOIN ").Append(join.Key).Append(" ON ").Append(string.Join(" AND ", join.Value));
                text.Append(" WHERE ").Append(conditions.Count == 0 ? "1 = 1" : string.Join(" AND ", conditions)).Append(' ');
                sql = sql.Substring(0, from) + text + sql.Substring(whereEnd);
            }
            return sql;
        }

        private static string Alias(string item)
        {
            Match m = Regex.Match(item.Trim(), @"(\w+)$");
            return m.Success ? m.Groups[1].Value : item.Trim();
        }

        /// <summary>The first match of 'word' at the block's own depth in [from, to), or -1.</summary>
        private static int TopLevel(string masked, int from, int to, Regex word)
        {
            if (from < 0) return -1;
            int depth = 0;
            for (int i = from; i < to; i++)
            {
                if (masked[i] == '(') depth++;
                else if (masked[i] == ')') depth--;
                else if (depth == 0 && (i == 0 || !char.IsLetterOrDigit(masked[i - 1]) && masked[i - 1] != '_'))
                {
                    Match m = word.Match(masked, i, to - i);
                    if (m.Success && m.Index == i) return i;
                }
            }
            return -1;
        }

        /// <summary>The pieces of sql[from, to) between top-level separators (a comma or the word AND).</summary>
        private static List<string> Split(string sql, string masked, int from, int to, string separator)
        {
            var pieces = new List<string>();
            int depth = 0, last = from;
            bool word = char.IsLetter(separator[0]);
            for (int i = from; i < to; i++)
            {
                if (masked[i] == '(') depth++;
                else if (masked[i] == ')') depth--;
                else if (depth == 0 && string.Compare(masked, i, separator, 0, separator.Length, StringComparison.OrdinalIgnoreCase) == 0
                    && (!word || ((i == 0 || !char.IsLetterOrDigit(masked[i - 1])) && (i + separator.Length >= to || !char.IsLetterOrDigit(masked[i + separator.Length])))))
                {
                    pieces.Add(sql.Substring(last, i - last));
                    last = i + separator.Length;
                }
            }
            pieces.Add(sql.Substring(last, to - last));
            return pieces;
        }

        /// <summary>sql with the insides of string literals blanked, so that positions stay the same.</summary>
        private static string Mask(string sql)
        {
            var masked = new StringBuilder(sql);
            bool inside = false;
            for (int i = 0; i < sql.Length; i++)
            {
                if (sql[i] == '\'') inside = !inside;
                else if (inside) masked[i] = ' ';
            }
            return masked.ToString();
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

using System;
using Ldcommon;
using Oracle.ManagedDataAccess.Client;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Ekyc.Tests
{
    /// <summary>The test database (db/ekyc.sql on the Oracle stand-in) and rows written into it.</summary>
    internal static class Db
    {
        public static readonly string Connectionstring =
            Environment.GetEnvironmentVariable("EKYC_DB") ?? "User Id=ekyc;Password=ekyc;Data Source=127.0.0.1:5432/ekyc";

        /// <summary>A caller's context with its connection opened, as the library's callers hand it in.</summary>
        public static ldclasslibrary Open()
        {
            var lo = new ldclasslibrary(Connectionstring);
            // Opened here, as the library expects. Closing is up to the caller.
            lo.gcConn.Open();
            return lo;
        }

        /// <summary>Runs statements of the test's own, each with the same binds.</summary>
        public static void Run(string[] statements, params object[] binds)
        {
            // A connection of its own. With no transaction each statement is committed as it runs,
            // so the library's connections see the rows.
            using (var conn = new OracleConnection(Connectionstring))
            {
                conn.Open();
                foreach (string sql in statements)
                    Command(sql, conn, binds).ExecuteNonQuery();
            }
        }

        public static void Run(string sql, params object[] binds)
        {
            Run(new[] { sql }, binds);
        }

        /// <summary>The rows a query of the test's own reads, with its binds.</summary>
        public static System.Data.DataTable Read(string sql, params object[] binds)
        {
            using (var conn = new OracleConnection(Connectionstring))
            {
                conn.Open();
                var table = new System.Data.DataTable();
                new OracleDataAdapter(Command(sql, conn, binds)).Fill(table);
                return table;
            }
        }

        private static OracleCommand Command(string sql, OracleConnection conn, object[] binds)
        {
            // Binding by name lets one pair list serve statements that use a name several times or
            // in any order.
            var cmd = new OracleCommand(sql, conn) { BindByName = true };
            // Binds alternate name and value. An odd count throws IndexOutOfRangeException at the
            // last name.
            for (int i = 0; i < binds.Length; i += 2)
                cmd.Parameters.Add(new OracleParameter((string)binds[i], binds[i + 1]));
            return cmd;
        }

        /// <summary>The values of one column, in the order the rows come.</summary>
        public static string[] Column(System.Data.DataTable table, string column)
        {
            var values = new System.Collections.Generic.List<string>();
            foreach (System.Data.DataRow row in table.Rows)
                values.Add(System.Convert.ToString(row[column]));
            return values.ToArray();
        }

        /// <summary>A value no other test uses, so tests can run against one database.</summary>
        public static string Unique(int length)
        {
            // Format "N" gives 32 hex digits, so length can be at most 32.
            string digits = Guid.NewGuid().ToString("N").ToUpperInvariant();
            return digits.Substring(0, length);
        }
    }
}

// Stand-in for Oracle's ODP.NET managed driver (Oracle.ManagedDataAccess.Client).
// An Oracle server cannot run on these machines, so these types hand every statement on to
// PostgreSQL 15 with the orafce extension through Npgsql. Only the types and members the Ekyc
// library calls are here; OracleSql.cs translates the Oracle syntax its SQL uses and PostgreSQL lacks.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using Npgsql;
using NpgsqlTypes;

namespace Oracle.ManagedDataAccess.Client
{
    public enum OracleDbType
    {
        Blob, Char, NChar, Varchar2
    }

    /// <summary>
    /// Carries only a message and an inner exception; ODP.NET's OracleException also exposes Number
    /// and Errors, which code here cannot read.
    /// </summary>
    public sealed class OracleException : DbException
    {
        public OracleException(string message, Exception inner) : base(message, inner) { }
    }

    public sealed class OracleConnection : DbConnection
    {
        private string connectionString = string.Empty;
        internal NpgsqlConnection Inner;
        internal OracleTransaction CurrentTransaction;

        public OracleConnection() { }

        public OracleConnection(string connectionString) { ConnectionString = connectionString; }

        public override string ConnectionString
        {
            get { return connectionString; }
            set { connectionString = value ?? string.Empty; }
        }

        public override string Database { get { return Inner == null ? string.Empty : Inner.Database; } }
        public override string DataSource { get { return Inner == null ? string.Empty : Inner.DataSource; } }
        public override string ServerVersion { get { return Inner == null ? string.Empty : Inner.ServerVersion; } }

        public override ConnectionState State
        {
            get { return Inner == null ? ConnectionState.Closed : Inner.State; }
        }

        // ODP.NET's "User Id=..;Password=..;Data Source=host:port/database" becomes Npgsql's.
        internal static string ToNpgsql(string oracle)
        {
            // Only User Id, Password, Connection Timeout, Pooling and a Data Source of the form
            // host[:port][/database] are read, and other keys are dropped; ODP.NET also takes TNS
            // aliases and full descriptors, which this parse would treat as a host name.
            var ora = new DbConnectionStringBuilder { ConnectionString = oracle };
            var pg = new NpgsqlConnectionStringBuilder();
            foreach (string key in ora.Keys)
            {
                string value = Convert.ToString(ora[key]);
                switch (key.Replace(" ", "").ToLowerInvariant())
                {
                    case "userid": pg.Username = value; break;
                    case "password": pg.Password = value; break;
                    case "datasource":
                        string hostPort = value, database = null;
                        int slash = value.IndexOf('/');
                        if (slash >= 0) { hostPort = value.Substring(0, slash); database = value.Substring(slash + 1); }
                        int colon = hostPort.LastIndexOf(':');
                        if (colon >= 0) { pg.Port = int.Parse(hostPort.Substring(colon + 1)); hostPort = hostPort.Substring(0, colon); }
                        pg.Host = hostPort;
                        if (!string.IsNullOrEmpty(database)) pg.Database = database;
                        break;
                    case "connectiontimeout": pg.Timeout = int.Parse(value); break;
                    case "pooling": pg.Pooling = bool.Parse(value); break;
                }
            }
            return pg.ConnectionString;
        }

        public override void Open()
        {
            if (Inner == null)
                Inner = new NpgsqlConnection(ToNpgsql(connectionString));
            try
            {
                Inner.Open();
            }
            catch (NpgsqlException e)
            {
                // Every Npgsql failure to connect, a bad password included, becomes ORA-12541
                // here, while ODP.NET raises the Oracle error that matches the cause.
                throw new OracleException("ORA-12541: TNS:no listener (" + e.Message + ")", e);
            }
        }

        public override void Close()
        {
            if (Inner != null)
                Inner.Close();
            CurrentTransaction = null;
        }

        public new OracleTransaction BeginTransaction()
        {
            return (OracleTransaction)BeginDbTransaction(IsolationLevel.ReadCommitted);
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            CurrentTransaction = new OracleTransaction(this, Inner.BeginTransaction(isolationLevel));
            return CurrentTransaction;
        }

        public override void ChangeDatabase(string databaseName) { Inner.ChangeDatabase(databaseName); }

        public new OracleCommand CreateCommand() { return new OracleCommand(string.Empty, this); }

        protected override DbCommand CreateDbCommand() { return CreateCommand(); }

        protected override void Dispose(bool disposing)
        {
            if (disposing && Inner != null)
            {
                Inner.Dispose();
                Inner = null;
            }
            base.Dispose(disposing);
        }
    }

    public sealed class OracleTransaction : DbTransaction
    {
        private readonly OracleConnection connection;
        internal readonly NpgsqlTransaction Inner;

        internal OracleTransaction(OracleConnection connection, NpgsqlTransaction inner)
        {
            this.connection = connection;
            Inner = inner;
        }

        /// <summary>null once the transaction has ended or its connection is closed, as in ODP.NET.</summary>
        public new OracleConnection Connection
        {
            get { return connection.CurrentTransaction == this && connection.State == ConnectionState.Open ? connection : null; }
        }

        protected override DbConnection DbConnection { get { return connection; } }
        public override IsolationLevel IsolationLevel { get { return Inner.IsolationLevel; } }

        public override void Commit()
        {
            Inner.Commit();
            connection.CurrentTransaction = null;
        }

        public override void Rollback()
        {
            Inner.Rollback();
            connection.CurrentTransaction = null;
        }
    }

    public sealed class OracleParameter : DbParameter
    {
        private string parameterName = string.Empty;
        private string sourceColumn = string.Empty;
        private OracleDbType oracleDbType = OracleDbType.Varchar2;
        private bool typeSet;

        public OracleParameter() { }

        public OracleParameter(string parameterName, object value)
        {
            ParameterName = parameterName;
            Value = value;
        }

        public OracleParameter(string parameterName, OracleDbType type)
        {
            ParameterName = parameterName;
            OracleDbType = type;
        }

        public OracleParameter(string parameterName, OracleDbType type, ParameterDirection direction)
            : this(parameterName, type)
        {
            Direction = direction;
        }

        public OracleParameter(string parameterName, OracleDbType type, int size)
            : this(parameterName, type)
        {
            Size = size;
        }

        public OracleDbType OracleDbType
        {
            get { return oracleDbType; }
            set { oracleDbType = value; typeSet = true; }
        }

        internal bool TypeSet { get { return typeSet; } }

        public override DbType DbType { get; set; } = DbType.String;
        public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;
        public override bool IsNullable { get; set; } = true;

        public override string ParameterName
        {
            get { return parameterName; }
            set { parameterName = value ?? string.Empty; }
        }

        public override int Size { get; set; }

        public override string SourceColumn
        {
            get { return sourceColumn; }
            set { sourceColumn = value ?? string.Empty; }
        }

        public override bool SourceColumnNullMapping { get; set; }
        public override object Value { get; set; }

        public override void ResetDbType() { DbType = DbType.String; }

        // The name as it stands after ':' in the SQL.
        internal string BindName { get { return parameterName.TrimStart(':').Trim(); } }
    }

    public sealed class OracleParameterCollection : DbParameterCollection
    {
        private readonly List<OracleParameter> items = new List<OracleParameter>();

        internal IList<OracleParameter> Items { get { return items; } }

        public OracleParameter Add(OracleParameter value)
        {
            items.Add(value);
            return value;
        }

        public OracleParameter Add(string name, object value)
        {
            return Add(new OracleParameter(name, value));
        }

        public OracleParameter Add(string name, OracleDbType type)
        {
            return Add(new OracleParameter(name, type));
        }

        public OracleParameter Add(string name, OracleDbType type, int size)
        {
            return Add(new OracleParameter(name, type, size));
        }

        public override int Add(object value)
        {
            items.Add((OracleParameter)value);
            return items.Count - 1;
        }

        public override void AddRange(Array values)
        {
            foreach (object value in values)
                Add(value);
        }

        public new OracleParameter this[int index]
        {
            get { return items[index]; }
            set { items[index] = value; }
        }

        public new OracleParameter this[string name]
        {
            get { return items[IndexOf(name)]; }
            set { items[IndexOf(name)] = value; }
        }

        public override int Count { get { return items.Count; } }
        public override object SyncRoot { get { return ((ICollection)items).SyncRoot; } }
        public override void Clear() { items.Clear(); }
        public override bool Contains(object value) { return items.Contains(value as OracleParameter); }
        public override bool Contains(string value) { return IndexOf(value) >= 0; }
        public override void CopyTo(Array array, int index) { ((ICollection)items).CopyTo(array, index); }
        public override IEnumerator GetEnumerator() { return items.GetEnumerator(); }
        public override int IndexOf(object value) { return items.IndexOf(value as OracleParameter); }

        public override int IndexOf(string parameterName)
        {
            string name = (parameterName ?? string.Empty).TrimStart(':');
            return items.FindIndex(p => string.Equals(p.BindName, name, StringComparison.OrdinalIgnoreCase));
        }

        public override void Insert(int index, object value) { items.Insert(index, (OracleParameter)value); }
        public override void Remove(object value) { items.Remove(value as OracleParameter); }
        public override void RemoveAt(int index) { items.RemoveAt(index); }
        public override void RemoveAt(string parameterName) { items.RemoveAt(IndexOf(parameterName)); }
        protected override DbParameter GetParameter(int index) { return items[index]; }
        protected override DbParameter GetParameter(string parameterName) { return this[parameterName]; }
        protected override void SetParameter(int index, DbParameter value) { items[index] = (OracleParameter)value; }
        protected override void SetParameter(string parameterName, DbParameter value) { this[parameterName] = (OracleParameter)value; }
    }

    public sealed class OracleCommand : DbCommand
    {
        private readonly OracleParameterCollection parameters = new OracleParameterCollection();
        private string commandText = string.Empty;
        private OracleConnection connection;

        public OracleCommand() { }

        public OracleCommand(string commandText) { CommandText = commandText; }

        public OracleCommand(string commandText, OracleConnection connection)
        {
            CommandText = commandText;
            this.connection = connection;
        }

        /// <summary>false (ODP.NET's default): the parameters bind to the placeholders in order.</summary>
        public bool BindByName { get; set; }

        /// <summary>When above 0, each parameter's Value is an array and the statement runs once a row.</summary>
        public int ArrayBindCount { get; set; }

        public override string CommandText
        {
            get { return commandText; }
            set { commandText = value ?? string.Empty; }
        }

        /// <summary>
        /// 30 seconds here, handed to Npgsql in Build; ODP.NET's default is 0, which sets no limit.
        /// </summary>
        public override int CommandTimeout { get; set; } = 30;
        public override CommandType CommandType { get; set; } = CommandType.Text;
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }

        public new OracleConnection Connection
        {
            get { return connection; }
            set { connection = value; }
        }

        protected override DbConnection DbConnection
        {
            get { return connection; }
            set { connection = (OracleConnection)value; }
        }

        public new OracleParameterCollection Parameters { get { return parameters; } }
        protected override DbParameterCollection DbParameterCollection { get { return parameters; } }

        public new OracleTransaction Transaction { get; set; }

        protected override DbTransaction DbTransaction
        {
            get { return Transaction; }
            set { Transaction = (OracleTransaction)value; }
        }

        /// <summary>
        /// Cancel does nothing here; in ODP.NET it stops the statement running on the connection.
        /// </summary>
        public override void Cancel() { }
        public override void Prepare() { }

        protected override DbParameter CreateDbParameter() { return new OracleParameter(); }

        private NpgsqlCommand Build(int row)
        {
            if (connection == null || connection.State != ConnectionState.Open)
                throw new InvalidOperationException("Connection must be open for this operation");

            List<OracleParameter> used;
            HashSet<OracleParameter> repeated = new HashSet<OracleParameter>();
            string sql;
            if (CommandType == CommandType.StoredProcedure)
            {
                // a procedure of a package stands as a function of a schema: its inputs in order, its outputs the columns it returns
                used = parameters.Items.Where(p => p.Direction != ParameterDirection.Output).ToList();
                // Runs a PostgreSQL function as SELECT * FROM name($1, ...), binding every
                // parameter whose direction is not Output by position; ODP.NET calls the PL/SQL
                // procedure and binds Output parameters too. Example: inputs a, b and output c on
                // pkg.proc give SELECT * FROM pkg.proc($1, $2).
                sql = "SELECT * FROM " + commandText + "(" + string.Join(", ", used.Select((p, i) => "$" + (i + 1))) + ")";
            }
            else
                sql = OracleSql.Translate(commandText, parameters.Items, BindByName, out used, out repeated);
            var command = new NpgsqlCommand(sql, connection.Inner);
            command.CommandTimeout = CommandTimeout;
            foreach (OracleParameter p in used)
            {
                object value = p.Value;
                if (row >= 0 && value is Array && !(value is byte[]))
                    value = ((Array)value).GetValue(row);
                command.Parameters.Add(ToNpgsql(p, value, repeated.Contains(p)));
            }
            return command;
        }

        /// <summary>
        /// A string goes as 'unknown', so that PostgreSQL gives it the type its place needs, as Oracle converts;
        /// one bound in several places goes as text, as its places may need different types.
        /// </summary>
        private static NpgsqlParameter ToNpgsql(OracleParameter p, object value, bool repeated)
        {
            var np = new NpgsqlParameter();
            if (value is string && ((string)value).Length == 0)
                value = null;                     // Oracle stores '' as NULL
            if (value is char)
                value = value.ToString();
            np.Value = value ?? DBNull.Value;
            if (value == null || value == DBNull.Value || value is string)
                np.NpgsqlDbType = p.OracleDbType == OracleDbType.Blob && p.TypeSet ? NpgsqlDbType.Bytea
                    : repeated && value is string ? NpgsqlDbType.Text : NpgsqlDbType.Unknown;
            return np;
        }

        private T Run<T>(Func<NpgsqlCommand, T> run)
        {
            try
            {
                using (NpgsqlCommand command = Build(-1))
                    return run(command);
            }
            catch (PostgresException e)
            {
                // The code after ORA- is PostgreSQL's five-character SQLSTATE, not the Oracle
                // error number ODP.NET would report for the same failure.
                throw new OracleException("ORA-" + e.SqlState + ": " + e.MessageText, e);
            }
        }

        /// <summary>Runs a stored procedure and gives its output parameters the values it returns.</summary>
        private int RunProcedure(NpgsqlCommand command)
        {
            var outputs = parameters.Items.Where(p => p.Direction != ParameterDirection.Input).ToList();
            using (NpgsqlDataReader reader = command.ExecuteReader())
            {
                if (!reader.Read())
                    return 0;
                for (int i = 0; i < outputs.Count; i++)
                {
                    // An output takes the returned column of its name; failing that, the column at
                    // its own position, capped at the last one, so with three outputs and two
                    // columns the third reads column 1. ODP.NET fills each output from the
                    // procedure's own OUT argument.
                    int column = Enumerable.Range(0, reader.FieldCount).FirstOrDefault(c => string.Equals(reader.GetName(c), outputs[i].BindName, StringComparison.OrdinalIgnoreCase));
                    if (!string.Equals(reader.GetName(column), outputs[i].BindName, StringComparison.OrdinalIgnoreCase))
                        column = Math.Min(i, reader.FieldCount - 1);
                    outputs[i].Value = reader.GetValue(column);
                }
                return -1;
            }
        }

        public override int ExecuteNonQuery()
        {
            if (CommandType == CommandType.StoredProcedure)
                return Run(RunProcedure);
            if (ArrayBindCount <= 0)
                return Run(c => c.ExecuteNonQuery());

            int total = 0;
            try
            {
                // Runs one round trip per array row, with Build taking element row of each array
                // parameter (a byte[] stays whole), and sums the rows affected; ODP.NET sends the
                // whole array in one execution.
                for (int row = 0; row < ArrayBindCount; row++)
                    using (NpgsqlCommand command = Build(row))
                        total += command.ExecuteNonQuery();
            }
            catch (PostgresException e)
            {
                throw new OracleException("ORA-" + e.SqlState + ": " + e.MessageText, e);
            }
            return total;
        }

        public override object ExecuteScalar()
        {
            return Run(c => c.ExecuteScalar());
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            try
            {
                NpgsqlCommand command = Build(-1);
                return command.ExecuteReader(behavior);
            }
            catch (PostgresException e)
            {
                throw new OracleException("ORA-" + e.SqlState + ": " + e.MessageText, e);
            }
        }
    }

    public sealed class OracleDataAdapter : DbDataAdapter
    {
        public OracleDataAdapter() { }

        public OracleDataAdapter(OracleCommand selectCommand) { SelectCommand = selectCommand; }

        public OracleDataAdapter(string selectCommandText, OracleConnection connection)
        {
            SelectCommand = new OracleCommand(selectCommandText, connection);
        }

        public new OracleCommand SelectCommand
        {
            get { return (OracleCommand)base.SelectCommand; }
            set { base.SelectCommand = value; }
        }

        // Oracle gives unquoted column names in upper case; PostgreSQL in lower case.
        private static void UpperCase(IEnumerable<DataTable> tables)
        {
            // Any name with no upper-case letters is upper-cased, including a quoted lower-case
            // alias that Oracle would return as written.
            foreach (DataTable table in tables)
                foreach (DataColumn column in table.Columns)
                    if (column.ColumnName == column.ColumnName.ToLowerInvariant())
                        column.ColumnName = column.ColumnName.ToUpperInvariant();
        }

        protected override int Fill(DataTable[] dataTables, int startRecord, int maxRecords, IDbCommand command, CommandBehavior behavior)
        {
            int rows = base.Fill(dataTables, startRecord, maxRecords, command, behavior);
            UpperCase(dataTables);
            return rows;
        }

        protected override int Fill(DataSet dataSet, int startRecord, int maxRecords, string srcTable, IDbCommand command, CommandBehavior behavior)
        {
            int rows = base.Fill(dataSet, startRecord, maxRecords, srcTable, command, behavior);
            UpperCase(dataSet.Tables.Cast<DataTable>());
            return rows;
        }
    }
}

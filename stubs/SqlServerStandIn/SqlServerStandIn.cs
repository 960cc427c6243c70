// SqlServerStandIn: a thin ADO.NET provider that stands in for SQL Server (System.Data.SqlClient).
// It takes a SQL Server style connection string and the T-SQL that src/ sends, and hands both on to
// PostgreSQL through Npgsql (NpgsqlConnection/NpgsqlCommand). Each statement is adapted only where
// PostgreSQL can't take the T-SQL (TOP n, convert(varchar,x,120), execute proc 'arg', CHAR(n));
// the rest (getdate, len, charindex, isnull, text + text, the collation ...) is in tsql-compat.sql.
// PostgreSQL's duplicate-key and value-too-long errors come back in SQL Server's Chinese wording.
// Web.config: <add name="SqlServerStandIn" invariant="SqlServerStandIn" description="SQL Server stand-in"
//   type="SqlServerStandIn.SqlServerStandInFactory, SqlServerStandIn" /> under system.data/DbProviderFactories.
using System;
using System.Data;
using System.Data.Common;
using System.Text;
using System.Text.RegularExpressions;
using Npgsql;

namespace SqlServerStandIn
{
    public sealed class SqlServerStandInFactory : DbProviderFactory
    {
        public static readonly SqlServerStandInFactory Instance = new SqlServerStandInFactory();

        public override DbConnection CreateConnection() { return new StandInConnection(); }
        public override DbCommand CreateCommand() { return new StandInCommand(); }
        /// <summary>
        /// Gives an NpgsqlParameter, not a SqlParameter as SqlClient's factory does, so SQL
        /// Server-only members such as SqlDbType are not on it.
        /// </summary>
        public override DbParameter CreateParameter() { return new NpgsqlParameter(); }
        public override DbDataAdapter CreateDataAdapter() { return new StandInDataAdapter(); }
    }

    public sealed class StandInDataAdapter : DbDataAdapter
    {
    }

    // SqlException's place: Number is SQL Server's error number (2627, 8152)
    public sealed class StandInException : DbException
    {
        public StandInException(string message, int number, Exception inner) : base(message, inner) { Number = number; }
        public int Number { get; private set; }
    }

    public sealed class StandInConnection : DbConnection
    {
        internal readonly NpgsqlConnection Inner = new NpgsqlConnection();
        string connStr = "";

        // Data Source=host[,port];Initial Catalog=db;User ID=u;Password=p  ->  Npgsql's keywords
        public override string ConnectionString
        {
            // Returns the string exactly as it was set, password included even after Open.
            // SqlConnection drops the password once the connection is open unless Persist Security
            // Info is true.
            get { return connStr; }
            set
            {
                connStr = value ?? "";
                DbConnectionStringBuilder sql = new DbConnectionStringBuilder { ConnectionString = connStr };
                NpgsqlConnectionStringBuilder pg = new NpgsqlConnectionStringBuilder();
                foreach (string key in sql.Keys)
                {
                    string v = Convert.ToString(sql[key]);
                    switch (key.ToLowerInvariant())
                    {
                        case "data source": case "server": case "address": case "addr": case "network address":
                            string[] hp = Regex.Replace(v, "^tcp:", "", RegexOptions.IgnoreCase).Split(',');
                            pg.Host = hp[0].Trim() == "." || hp[0].Trim() == "(local)" ? "127.0.0.1" : hp[0].Split('\\')[0].Trim();
                            if (hp.Length > 1) pg.Port = int.Parse(hp[1].Trim());
                            break;
                        case "initial catalog": case "database": pg.Database = v; break;
                        case "user id": case "uid": case "user": pg.Username = v; break;
                        case "password": case "pwd": pg.Password = v; break;
                        case "connect timeout": case "connection timeout": case "timeout": pg.Timeout = int.Parse(v); break;
                        case "pooling": pg.Pooling = bool.Parse(v); break;
                        case "max pool size": pg.MaxPoolSize = int.Parse(v); break;
                        case "min pool size": pg.MinPoolSize = int.Parse(v); break;
                        // Keys that only SQL Server knows, such as Integrated Security, are
                        // dropped, so Windows sign-in never happens as it would with SqlClient. A
                        // named instance after a backslash in the host is cut off, and a port is
                        // read only after a comma.
                        default: break; // SQL Server only (Integrated Security, MultipleActiveResultSets ...)
                    }
                }
                Inner.ConnectionString = pg.ConnectionString;
            }
        }

        public override string Database { get { return Inner.Database; } }
        public override string DataSource { get { return Inner.DataSource; } }
        public override string ServerVersion { get { return Inner.ServerVersion; } }
        public override ConnectionState State { get { return Inner.State; } }
        public override void ChangeDatabase(string databaseName) { Inner.ChangeDatabase(databaseName); }
        public override void Open() { Inner.Open(); }
        public override void Close() { Inner.Close(); }
        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) { return Inner.BeginTransaction(isolationLevel); }
        protected override DbCommand CreateDbCommand() { return new StandInCommand { Connection = this }; }
        protected override void Dispose(bool disposing) { if (disposing) Inner.Dispose(); base.Dispose(disposing); }
    }

    public sealed class StandInCommand : DbCommand
    {
        readonly NpgsqlCommand inner = new NpgsqlCommand();
        StandInConnection conn;
        string text = "";

        public override string CommandText
        {
            get { return text; }
            set { text = value ?? ""; inner.CommandText = TSql.Adapt(text); }
        }
        public override int CommandTimeout { get { return inner.CommandTimeout; } set { inner.CommandTimeout = value; } }
        public override CommandType CommandType { get { return inner.CommandType; } set { inner.CommandType = value; } }
        public override bool DesignTimeVisible { get { return inner.DesignTimeVisible; } set { inner.DesignTimeVisible = value; } }
        public override UpdateRowSource UpdatedRowSource { get { return inner.UpdatedRowSource; } set { inner.UpdatedRowSource = value; } }
        protected override DbConnection DbConnection
        {
            get { return conn; }
            set { conn = (StandInConnection)value; inner.Connection = conn == null ? null : conn.Inner; }
        }
        protected override DbParameterCollection DbParameterCollection { get { return inner.Parameters; } }
        protected override DbTransaction DbTransaction
        {
            get { return inner.Transaction; }
            set { inner.Transaction = (NpgsqlTransaction)value; }
        }
        public override void Cancel() { inner.Cancel(); }
        public override void Prepare() { inner.Prepare(); }
        protected override DbParameter CreateDbParameter() { return inner.CreateParameter(); }

        public override int ExecuteNonQuery()
        {
            // Only duplicate-key and value-too-long errors become a StandInException. Any other
            // server error comes out as Npgsql's PostgresException, where SqlClient would raise
            // SqlException for all of them.
            try { return inner.ExecuteNonQuery(); }
            catch (PostgresException e) when (TSql.Known(e)) { throw TSql.AsSqlServer(e); }
        }
        public override object ExecuteScalar()
        {
            try { return inner.ExecuteScalar(); }
            catch (PostgresException e) when (TSql.Known(e)) { throw TSql.AsSqlServer(e); }
        }
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            try { return inner.ExecuteReader(behavior); }
            catch (PostgresException e) when (TSql.Known(e)) { throw TSql.AsSqlServer(e); }
        }
        protected override void Dispose(bool disposing) { if (disposing) inner.Dispose(); base.Dispose(disposing); }
    }

    static class TSql
    {
        const RegexOptions IC = RegexOptions.IgnoreCase | RegexOptions.Singleline;
        static readonly Regex Literal = new Regex("'(?:[^']|'')*'", IC);
        // select [distinct] top n ...  ->  select [distinct] ... limit n
        static readonly Regex Top = new Regex(@"^(\s*select\s+(?:distinct\s+)?)top\s+\(?(\d+)\)?\s+(.*?)[\s;]*$", IC);
        // execute proc 'a','b'  ->  call proc('a','b')
        static readonly Regex Exec = new Regex(@"^\s*exec(?:ute)?\s+(\w+)\s*(.*?)[\s;]*$", IC);
        // convert(varchar(n), x, style)  ->  convert('varchar(n)', x, style): the type becomes text for tsql-compat's convert()
        static readonly Regex Conv = new Regex(@"\bconvert\s*\(\s*(n?(?:var)?char(?:\s*\(\s*\d+\s*\))?)\s*,", IC);
        // CHAR(10) (the function, not a type after AS)  ->  chr(10)
        static readonly Regex Char = new Regex(@"(?<!\bas\s+)\bchar\s*\(\s*(\d+)\s*\)", IC);

        public static string Adapt(string sql)
        {
            sql = Top.Replace(sql, "$1$3 limit $2");
            sql = Exec.Replace(sql, "call $1($2)");
            StringBuilder sb = new StringBuilder();
            int last = 0;
            foreach (Match m in Literal.Matches(sql))
            {
                sb.Append(Outside(sql.Substring(last, m.Index - last))).Append(m.Value);
                last = m.Index + m.Length;
            }
            return sb.Append(Outside(sql.Substring(last))).ToString();
        }

        static string Outside(string s)
        {
            return Char.Replace(Conv.Replace(s, "convert('$1',"), "chr($1)");
        }

        // SQL Server 2627 / 8152 in Chinese; other errors keep PostgreSQL's message
        public static bool Known(PostgresException e) { return e.SqlState == "23505" || e.SqlState == "22001"; }

        public static StandInException AsSqlServer(PostgresException e)
        {
            if (e.SqlState == "23505")
            {
                string d = e.Detail ?? "";
                int p1 = d.IndexOf(")=("), p2 = d.LastIndexOf(')');
                string keys = p1 >= 0 && p2 > p1 ? d.Substring(p1 + 3, p2 - p1 - 3) : "";
                string kind = (e.ConstraintName ?? "").EndsWith("pkey") || (e.ConstraintName ?? "").StartsWith("pk_") ? "PRIMARY KEY" : "UNIQUE KEY";
                return new StandInException("违反了 " + kind + " 约束“" + e.ConstraintName + "”。不能在对象“dbo." + e.TableName
                    + "”中插入重复键。重复键值为 (" + keys + ")。", 2627, e);
            }
            return new StandInException("将截断字符串或二进制数据。", 8152, e);
        }
    }
}

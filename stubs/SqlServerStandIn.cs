// Stand-in for SQL Server, which cannot be had here: an ADO.NET provider whose connection,
// command and transaction wrap Mono.Data.Sqlite. Each statement LINQ to SQL sends is handed to
// SQLite after the T-SQL that SQLite doesn't take is rewritten; a database file that doesn't
// exist yet is created from the schema file the connection string names.
// Connection string: "Data Source=<file>;Schema=<file.sql>", relative paths from the app's folder.
using System;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace DTweet.Stubs
{
    public sealed class SqlServerStandInFactory : DbProviderFactory
    {
        public static readonly SqlServerStandInFactory Instance = new SqlServerStandInFactory();

        public override DbConnection CreateConnection()
        {
            return new SqlServerStandInConnection();
        }
    }

    public class SqlServerStandInConnection : DbConnection
    {
        private static readonly object CreateLock = new object();
        private readonly SqliteConnection _inner = new SqliteConnection();
        private string _connectionString, _file, _schema;

        public override string ConnectionString
        {
            get { return _connectionString; }
            set
            {
                _connectionString = value;
                var builder = new DbConnectionStringBuilder { ConnectionString = value };
                _file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, (string)builder["Data Source"]);
                _schema = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, (string)builder["Schema"]);
                _inner.ConnectionString = "Data Source=" + _file;
            }
        }

        /// <summary>
        /// Always "main" in this stub, whereas SqlConnection.Database reports the database
        /// currently in use.
        /// </summary>
        public override string Database { get { return "main"; } }
        public override string DataSource { get { return _file; } }
        /// <summary>
        /// A fixed string in this stub, whereas SqlConnection.ServerVersion reports the version of
        /// the server it is connected to.
        /// </summary>
        public override string ServerVersion { get { return "10.00.1600"; } }
        public override ConnectionState State { get { return _inner.State; } }

        /// <summary>
        /// Ignores the name in this stub, unlike SqlConnection.ChangeDatabase, which switches the
        /// open connection to that database.
        /// </summary>
        public override void ChangeDatabase(string databaseName)
        {
        }

        /// <summary>
        /// SqlConnection.Open never creates a database; this stub creates a missing file on its
        /// first open and runs the schema file in it.
        /// </summary>
        public override void Open()
        {
            lock (CreateLock)
            {
                bool create = !File.Exists(_file);
                _inner.Open();
                if (!create) return;
                using (var command = _inner.CreateCommand())
                {
                    command.CommandText = TSql.ToSqlite(File.ReadAllText(_schema));
                    command.ExecuteNonQuery();
                }
            }
        }

        public override void Close()
        {
            _inner.Close();
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            return new SqlServerStandInTransaction(this, _inner.BeginTransaction());
        }

        protected override DbCommand CreateDbCommand()
        {
            return new SqlServerStandInCommand { Connection = this };
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) _inner.Dispose();
            base.Dispose(disposing);
        }

        internal SqliteConnection Inner { get { return _inner; } }
    }

    public class SqlServerStandInTransaction : DbTransaction
    {
        private readonly SqlServerStandInConnection _connection;

        public SqlServerStandInTransaction(SqlServerStandInConnection connection, SqliteTransaction inner)
        {
            _connection = connection;
            Inner = inner;
        }

        internal SqliteTransaction Inner { get; private set; }
        protected override DbConnection DbConnection { get { return _connection; } }
        public override IsolationLevel IsolationLevel { get { return Inner.IsolationLevel; } }
        public override void Commit() { Inner.Commit(); }
        public override void Rollback() { Inner.Rollback(); }
    }

    public class SqlServerStandInCommand : DbCommand
    {
        private readonly SqliteCommand _inner = new SqliteCommand();
        private SqlServerStandInConnection _connection;
        private SqlServerStandInTransaction _transaction;

        public override string CommandText { get; set; }
        public override int CommandTimeout { get { return _inner.CommandTimeout; } set { _inner.CommandTimeout = value; } }
        public override CommandType CommandType { get { return _inner.CommandType; } set { _inner.CommandType = value; } }
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get { return _inner.UpdatedRowSource; } set { _inner.UpdatedRowSource = value; } }

        protected override DbConnection DbConnection
        {
            get { return _connection; }
            set
            {
                _connection = (SqlServerStandInConnection)value;
                _inner.Connection = _connection == null ? null : _connection.Inner;
            }
        }

        protected override DbTransaction DbTransaction
        {
            get { return _transaction; }
            set
            {
                _transaction = (SqlServerStandInTransaction)value;
                _inner.Transaction = _transaction == null ? null : _transaction.Inner;
            }
        }

        protected override DbParameterCollection DbParameterCollection { get { return _inner.Parameters; } }

        public override void Cancel() { _inner.Cancel(); }
        /// <summary>
        /// Does nothing in this stub, while SqlCommand.Prepare asks the server for a prepared
        /// version of the command.
        /// </summary>
        public override void Prepare() { }
        protected override DbParameter CreateDbParameter() { return _inner.CreateParameter(); }

        public override int ExecuteNonQuery()
        {
            _inner.CommandText = TSql.ToSqlite(CommandText);
            return _inner.ExecuteNonQuery();
        }

        public override object ExecuteScalar()
        {
            _inner.CommandText = TSql.ToSqlite(CommandText);
            return _inner.ExecuteScalar();
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            _inner.CommandText = TSql.ToSqlite(CommandText);
            return _inner.ExecuteReader(behavior);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) _inner.Dispose();
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// Rewrites the T-SQL that LINQ to SQL and the schema use into SQLite's dialect.
    /// </summary>
    internal static class TSql
    {
        public static string ToSqlite(string sql)
        {
            sql = sql.Replace("[dbo].", "").Replace("SCOPE_IDENTITY()", "last_insert_rowid()");
            sql = Regex.Replace(sql, @"INT\s+IDENTITY\s*\(\s*1\s*,\s*1\s*\)\s+NOT NULL\s+PRIMARY KEY", "INTEGER PRIMARY KEY AUTOINCREMENT");
            sql = Regex.Replace(sql, @"NVARCHAR\s*\(\s*(\d+|MAX)\s*\)", "TEXT COLLATE NOCASE");
            // LINQ to SQL separates the statements of one batch by a blank line.
            sql = Regex.Replace(sql, @"\)\s*\r?\n\s*\r?\n\s*SELECT", ");\nSELECT");
            sql = ConvertToCast(sql);
            return TopToLimit(sql);
        }

        private static string ConvertToCast(string sql)
        {
            int start;
            while ((start = sql.IndexOf("CONVERT(Int,", StringComparison.Ordinal)) >= 0)
            {
                int end = ClosingParenthesis(sql, start + "CONVERT(".Length);
                string value = sql.Substring(start + "CONVERT(Int,".Length, end - start - "CONVERT(Int,".Length);
                sql = sql.Substring(0, start) + "CAST(" + value + " AS INTEGER)" + sql.Substring(end + 1);
            }
            return sql;
        }

        private static string TopToLimit(string sql)
        {
            Match top;
            while ((top = Regex.Match(sql, @"SELECT TOP \(([^)]+)\)")).Success)
            {
                int end = ClosingParenthesis(sql, top.Index);
                if (end < 0) end = sql.IndexOf(';', top.Index);
                if (end < 0) end = sql.Length;
                sql = sql.Substring(0, top.Index) + "SELECT" + sql.Substring(top.Index + top.Length, end - top.Index - top.Length)
                    + " LIMIT " + top.Groups[1].Value + sql.Substring(end);
            }
            return sql;
        }

        /// <summary>
        /// Index of the ")" that closes the level <paramref name="from"/> is in, or -1.
        /// </summary>
        private static int ClosingParenthesis(string sql, int from)
        {
            int depth = 0;
            for (int i = from; i < sql.Length; i++)
            {
                if (sql[i] == '(') depth++;
                else if (sql[i] == ')' && --depth < 0) return i;
            }
            return -1;
        }
    }
}

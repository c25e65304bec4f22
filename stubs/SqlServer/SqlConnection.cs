// Stand-in for System.Data.SqlClient's SqlConnection: a connection to the MariaDB server that replaces SQL Server
// (see README). The SQL Server connection string maps to MariaDB's host, port, database and user; a database that
// does not exist yet is created on first open.
using System.Data.Common;
using MySqlConnector;

namespace System.Data.SqlClient
{
    /// <summary>
    /// Passes every member through to one MySqlConnection: the SQL Server connection string is kept
    /// as given, and its MySQL form from ToMySql goes to that inner connection, which SqlCommand
    /// and DacServices reach through Inner.
    /// </summary>
    public class SqlConnection : DbConnection
    {
        private readonly MySqlConnection _inner = new MySqlConnection();
        private string _connectionString;

        public SqlConnection() { }

        public SqlConnection(string connectionString) { ConnectionString = connectionString; }

        public override string ConnectionString
        {
            get { return _connectionString; }
            set { _connectionString = value; _inner.ConnectionString = ToMySql(value); }
        }

        public override string Database => _inner.Database;
        public override string DataSource => _inner.DataSource;
        public override string ServerVersion => _inner.ServerVersion;
        public override ConnectionState State => _inner.State;

        public override void ChangeDatabase(string databaseName) => _inner.ChangeDatabase(databaseName);
        public override void Close() => _inner.Close();

        public override void Open()
        {
            try
            {
                _inner.Open();
            }
            catch (MySqlException e) when (e.ErrorCode == MySqlErrorCode.UnknownDatabase)
            {
                // Here an unknown database is created over a connection without a database and the
                // open retried; SqlClient's Open instead fails with a SqlException.
                var builder = new MySqlConnectionStringBuilder(_inner.ConnectionString);
                string database = builder.Database;
                builder.Database = "";
                using (var server = new MySqlConnection(builder.ConnectionString))
                using (var create = new MySqlCommand("CREATE DATABASE IF NOT EXISTS `" + database.Replace("`", "``") + "`", server))
                {
                    server.Open();
                    create.ExecuteNonQuery();
                }
                _inner.Open();
            }
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) => _inner.BeginTransaction(isolationLevel);

        protected override DbCommand CreateDbCommand() => new SqlCommand(null, this);

        internal MySqlConnection Inner => _inner;

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                _inner.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Maps a SQL Server connection string (Server=tcp:HOST,PORT; Initial Catalog; User ID; Password; Connection Timeout)
        /// to MariaDB's. Guids are kept as CHAR(36), the same as the EF Core side (UseSqlServer).
        /// </summary>
        internal static string ToMySql(string connectionString)
        {
            var source = new DbConnectionStringBuilder { ConnectionString = connectionString ?? "" };
            var target = new MySqlConnectionStringBuilder { GuidFormat = MySqlGuidFormat.Char36 };
            foreach (string key in source.Keys)
            {
                string value = Convert.ToString(source[key]);
                switch (key.ToLowerInvariant())
                {
                    case "server":
                    case "data source":
                        string[] hostPort = value.Replace("tcp:", "").Split(',');
                        target.Server = hostPort[0];
                        if (hostPort.Length > 1)
                            target.Port = uint.Parse(hostPort[1]);
                        break;
                    case "initial catalog":
                    case "database":
                        target.Database = value;
                        break;
                    case "user id":
                    case "uid":
                        target.UserID = value;
                        break;
                    case "password":
                    case "pwd":
                        target.Password = value;
                        break;
                    case "connection timeout":
                    case "connect timeout":
                        target.ConnectionTimeout = uint.Parse(value);
                        break;
                }
            }
            return target.ConnectionString;
        }
    }
}

// Stand-in for System.Data.SqlClient's SqlCommand: runs the command on MariaDB (see README), translating its T-SQL
// at run time (TSqlTranslator) and giving SQL Server's result type for COUNT (int, not bigint) from ExecuteScalar.
using System.Data.Common;
using System.Threading;
using System.Threading.Tasks;
using MySqlConnector;

namespace System.Data.SqlClient
{
    /// <summary>
    /// Keeps CommandText on this object and copies it, translated, into the wrapped MySqlCommand at
    /// each Execute call; the connection setter hands that command the MySqlConnection inside the
    /// given SqlConnection.
    /// </summary>
    public class SqlCommand : DbCommand
    {
        private readonly MySqlCommand _inner = new MySqlCommand();
        private SqlConnection _connection;

        public SqlCommand() { }

        public SqlCommand(string cmdText, SqlConnection connection)
        {
            CommandText = cmdText;
            DbConnection = connection;
        }

        public override string CommandText { get; set; }
        public override int CommandTimeout { get => _inner.CommandTimeout; set => _inner.CommandTimeout = value; }
        public override CommandType CommandType { get => _inner.CommandType; set => _inner.CommandType = value; }
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get => _inner.UpdatedRowSource; set => _inner.UpdatedRowSource = value; }

        protected override DbConnection DbConnection
        {
            get => _connection;
            set { _connection = (SqlConnection)value; _inner.Connection = _connection?.Inner; }
        }

        protected override DbParameterCollection DbParameterCollection => _inner.Parameters;
        protected override DbTransaction DbTransaction { get => _inner.Transaction; set => _inner.Transaction = (MySqlTransaction)value; }

        public override void Cancel() => _inner.Cancel();
        /// <summary>
        /// Does nothing in this stub, whereas SqlClient's Prepare creates a prepared statement on
        /// the server.
        /// </summary>
        public override void Prepare() { }
        protected override DbParameter CreateDbParameter() => _inner.CreateParameter();

        private MySqlCommand Translated()
        {
            _inner.CommandText = CommandType == CommandType.Text ? TSqlTranslator.Translate(CommandText, false) : CommandText;
            return _inner;
        }

        private static object SqlServerResult(object value) => value is long number && number >= int.MinValue && number <= int.MaxValue ? (int)number : value;

        public override int ExecuteNonQuery() => Translated().ExecuteNonQuery();
        public override object ExecuteScalar() => SqlServerResult(Translated().ExecuteScalar());
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) => Translated().ExecuteReader(behavior);

        public override Task<int> ExecuteNonQueryAsync(CancellationToken cancellationToken) => Translated().ExecuteNonQueryAsync(cancellationToken);
        public override async Task<object> ExecuteScalarAsync(CancellationToken cancellationToken) => SqlServerResult(await Translated().ExecuteScalarAsync(cancellationToken));
        protected override async Task<DbDataReader> ExecuteDbDataReaderAsync(CommandBehavior behavior, CancellationToken cancellationToken) => await Translated().ExecuteReaderAsync(behavior, cancellationToken);

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                _inner.Dispose();
            base.Dispose(disposing);
        }
    }
}

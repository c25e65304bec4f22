// Stand-in for Microsoft.SqlServer.Dac (DacFx): the "package" is the schema's T-SQL script; Deploy translates it for
// MariaDB and runs it into the target database, repeatably (see README).
using System.Data.SqlClient;
using System.IO;

namespace Microsoft.SqlServer.Dac
{
    public class DacPackage
    {
        internal string Script { get; private set; }

        public static DacPackage Load(Stream stream)
        {
            using (var reader = new StreamReader(stream))
                return new DacPackage { Script = reader.ReadToEnd() };
        }
    }

    public class DacServices
    {
        private readonly string _connectionString;

        public DacServices(string connectionString)
        {
            _connectionString = connectionString;
        }

        public void Deploy(DacPackage package, string targetDatabaseName, bool upgradeExisting = false)
        {
            var builder = new SqlConnectionStringBuilder(_connectionString);
            builder["Initial Catalog"] = targetDatabaseName;
            using (var connection = new SqlConnection(builder.ConnectionString))
            {
                connection.Open();
                using (var command = connection.Inner.CreateCommand())
                {
                    command.CommandText = TSqlTranslator.Translate(package.Script, true);
                    command.ExecuteNonQuery();
                }
            }
        }
    }
}

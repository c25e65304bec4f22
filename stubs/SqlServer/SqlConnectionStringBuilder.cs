// Stand-in for System.Data.SqlClient's SqlConnectionStringBuilder (SQL Server is replaced by MariaDB, see README).
using System.Data.Common;

namespace System.Data.SqlClient
{
    public class SqlConnectionStringBuilder : DbConnectionStringBuilder
    {
        public SqlConnectionStringBuilder() { }

        public SqlConnectionStringBuilder(string connectionString) { ConnectionString = connectionString; }
    }
}

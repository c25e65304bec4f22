// Stand-in for Microsoft.EntityFrameworkCore.SqlServer's UseSqlServer: hands EF Core to MariaDB through
// Pomelo.EntityFrameworkCore.MySql, with the same connection-string mapping as SqlConnection (see README).
using System.Data.SqlClient;

namespace Microsoft.EntityFrameworkCore
{
    public static class SqlServerDbContextOptionsExtensions
    {
        public static DbContextOptionsBuilder UseSqlServer(this DbContextOptionsBuilder optionsBuilder, string connectionString)
        {
            return optionsBuilder.UseMySql(SqlConnection.ToMySql(connectionString), new MariaDbServerVersion(new System.Version(10, 11)));
        }
    }
}

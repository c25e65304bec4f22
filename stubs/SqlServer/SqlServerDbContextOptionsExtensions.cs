// Stand-in for Microsoft.EntityFrameworkCore.SqlServer's UseSqlServer: hands EF Core to MariaDB through
// Pomelo.EntityFrameworkCore.MySql, with the same connection-string mapping as SqlConnection (see README).
using System;
using System.Data.SqlClient;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore.Diagnostics;

namespace Microsoft.EntityFrameworkCore
{
    public static class SqlServerDbContextOptionsExtensions
    {
        public static DbContextOptionsBuilder UseSqlServer(this DbContextOptionsBuilder optionsBuilder, string connectionString)
        {
            return optionsBuilder.UseMySql(SqlConnection.ToMySql(connectionString), new MariaDbServerVersion(new System.Version(10, 11)))
                                 .AddInterceptors(new MicrosecondInterceptor());
        }

        /// <summary>
        /// SQL Server's datetime2 keeps 100 ns, MariaDB's datetime(6) one microsecond: times are cut to the microsecond
        /// before they are saved, so the entity the program keeps equals the stored row, as it does on SQL Server.
        /// </summary>
        private class MicrosecondInterceptor : SaveChangesInterceptor
        {
            public override InterceptionResult<int> SavingChanges(DbContextEventData eventData, InterceptionResult<int> result)
            {
                Truncate(eventData.Context);
                return result;
            }

            public override ValueTask<InterceptionResult<int>> SavingChangesAsync(DbContextEventData eventData, InterceptionResult<int> result, CancellationToken cancellationToken = default)
            {
                Truncate(eventData.Context);
                return ValueTask.FromResult(result);
            }

            private static void Truncate(DbContext context)
            {
                foreach (var entry in context.ChangeTracker.Entries())
                    if (entry.State == EntityState.Added || entry.State == EntityState.Modified)
                        foreach (var property in entry.Properties)
                            if (property.CurrentValue is DateTime time && time.Ticks % 10 != 0)
                                property.CurrentValue = time.AddTicks(-(time.Ticks % 10));
            }
        }
    }
}

// Stand-in for Hangfire.SqlServer's UseSqlServerStorage: keeps Hangfire's jobs in memory (Hangfire.InMemory), see README.
namespace Hangfire
{
    public static class SqlServerStorageExtensions
    {
        public static IGlobalConfiguration<Hangfire.InMemory.InMemoryStorage> UseSqlServerStorage(this IGlobalConfiguration configuration, string nameOrConnectionString)
        {
            return configuration.UseInMemoryStorage();
        }
    }
}

// Stand-in for Microsoft.Extensions.Caching.SqlServer: the distributed cache is kept in memory (see README).
using System;
using Microsoft.Extensions.Caching.SqlServer;

namespace Microsoft.Extensions.Caching.SqlServer
{
    /// <summary>
    /// AddDistributedSqlServerCache below never calls setupAction, so these options stay unread,
    /// unlike the library, which applies them.
    /// </summary>
    public class SqlServerCacheOptions
    {
        public string ConnectionString { get; set; }
        public string SchemaName { get; set; }
        public string TableName { get; set; }
    }
}

namespace Microsoft.Extensions.DependencyInjection
{
    public static class SqlServerCachingServicesExtensions
    {
        public static IServiceCollection AddDistributedSqlServerCache(this IServiceCollection services, Action<SqlServerCacheOptions> setupAction)
        {
            return services.AddDistributedMemoryCache();
        }
    }
}

using GALBERIX.ISQM.Core.Services.SQL;
using Microsoft.Extensions.Configuration;

namespace GALBERIX.ISQM.Data
{
    public class ConnectionStringService : IConnectionStringService
    {
        /// <summary>
        /// Holds the configuration supplied to the constructor, which every later call reads from.
        /// </summary>
        private IConfiguration _config;
        public ConnectionStringService(IConfiguration config)
        {
            _config = config;
        }
        /// <summary>
        /// Generate the connection string for this application. This will use the configuration found
        /// in the Server properties for database name, username and password
        /// </summary>
        public string GetApplicationConnectionString()
        {
            // Each indexer lookup returns null when the key is absent rather than throwing, so a
            // missing setting reaches the builder as null.
            return GenericConnectionStringBuilder.GetConnectionString(_config["Application:SQL:Server"],
                _config["Application:SQL:ApplicationDatabase"],
                _config["Application:SQL:Username"],
                _config["Application:SQL:Password"]);
        }
    }
}

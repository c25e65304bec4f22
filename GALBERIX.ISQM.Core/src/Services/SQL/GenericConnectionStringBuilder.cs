/*
 * Builds a SQL Server connection string that uses a SQL login over TCP port 1433, requires
 * encryption and validates the server certificate.
 */
using System.Data.SqlClient;

namespace GALBERIX.ISQM.Core.Services.SQL
{
    public static class GenericConnectionStringBuilder
    {
        public static string GetConnectionString(string server, string initialCatalog, 
            string username, string password)
        {
            SqlConnectionStringBuilder connectionStringBuilder = new SqlConnectionStringBuilder();
            // The prefix and port are added here, so a server argument of myserver becomes
            // tcp:myserver,1433.
            connectionStringBuilder["Server"] = "tcp:" + server + ",1433";
            connectionStringBuilder["Initial Catalog"] = initialCatalog;
            connectionStringBuilder["Persist Security Info"] = "False";
            connectionStringBuilder["User ID"] = username;
            connectionStringBuilder["Password"] = password;
            connectionStringBuilder["MultipleActiveResultSets"] = "False";
            connectionStringBuilder["Encrypt"] = "True";
            // With Encrypt set to True, this makes the client validate the server's certificate
            // instead of accepting any.
            connectionStringBuilder["TrustServerCertificate"] = "False";
            connectionStringBuilder["Connection Timeout"] = "30";
            return connectionStringBuilder.ConnectionString;
        }
    }
}

namespace GALBERIX.ISQM.Data
{
    /// <summary>
    /// Only the application connection string is exposed; there is no other getter.
    /// </summary>
    public interface IConnectionStringService
    {
        /// <summary>
        /// Gets the regular application connection string
        /// </summary>
        /// <returns></returns>
        string GetApplicationConnectionString();
    }
}

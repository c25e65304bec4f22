namespace GALBERIX.ISQM.Logic.Extensions
{
    public static class ServiceConstants
    {
        /// <summary>
        /// Deletes are soft unless the caller asks otherwise
        /// </summary>
        public const bool DefaultSoftDelete = true;
    }
}

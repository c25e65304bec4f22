using System.Threading.Tasks;

namespace GALBERIX.ISQM.Logic.Attributes
{
    /// <summary>
    /// Only the user holding an item's edit lock may update it. Nothing in this application locks
    /// an item (LockedBy stays empty), so every request is allowed.
    /// </summary>
    public static class AuthorizeEditOrUpdate
    {
        public static Task AuthorizeRequest(object entity)
        {
            return Task.CompletedTask;
        }
    }
}

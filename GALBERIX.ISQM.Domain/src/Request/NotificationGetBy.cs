/*
 * Filters notifications by read state; All is 0, the default.
 */
namespace GALBERIX.ISQM.Domain.Request
{
    public enum NotificationGetBy
    {
        All,
        Read,
        NotRead
    }
}

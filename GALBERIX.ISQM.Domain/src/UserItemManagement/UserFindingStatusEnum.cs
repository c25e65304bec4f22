/*
 * Two finding states, with Open at 0 and Completed at 1.
 */
namespace GALBERIX.ISQM.Domain.UserItemManagement
{
    public enum UserFindingStatusEnum
    {
        Open,
        Completed
    }
}

/*
 * Four test states, from NotStarted at 0 to PastDue at 3.
 */
namespace GALBERIX.ISQM.Domain.UserItemManagement
{
    public enum UserTestStatusEnum
    {
        NotStarted,
        InProgress,
        Completed,
        PastDue
    }
}

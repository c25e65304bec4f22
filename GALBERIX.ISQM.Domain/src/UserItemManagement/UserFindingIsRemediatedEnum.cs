/*
 * Two finding states, with Open at 0 and Remediation at 1.
 */
namespace GALBERIX.ISQM.Domain.UserItemManagement
{
    public enum UserFindingIsRemediatedEnum
    {
        Open,
        Remediation
    }
}

/*
 * Four finding groupings, from OpenFinding at 0 to Completed at 3.
 */
namespace GALBERIX.ISQM.Domain.UserItemManagement
{
    public enum UserFindingTypeEnum
    {
        OpenFinding,
        OpenDeficiency,
        Remediated,
        Completed
    }
}

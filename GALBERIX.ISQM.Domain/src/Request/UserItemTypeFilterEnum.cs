/*
 * Item types 0 to 7, matching ItemTypeEnum's first eight members by name and value.
 */
namespace GALBERIX.ISQM.Domain.Request
{
    public enum UserItemTypeFilterEnum
    {
        Component,
        Process,
        Objective,
        Requirement,
        Risk,
        Response,
        Test,
        Finding
    }
}

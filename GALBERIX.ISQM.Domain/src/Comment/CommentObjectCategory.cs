/*
 * Eight kinds of commentable object, valued 0 to 7 in declaration order.
 */
namespace GALBERIX.ISQM.Domain.Comment
{
    public enum CommentObjectCategory
    {
        Component,
        ComponentActivity,
        Objective,
        Requirement,
        Risk,
        Response,
        Test,
        Finding
    }
}

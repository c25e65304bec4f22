/*
 * Unresolved is 0, so an unset comment state reads as unresolved.
 */
namespace GALBERIX.ISQM.Domain.Comment
{
    public enum CommentState
    {
        Unresolved,
        Resolved
    }
}

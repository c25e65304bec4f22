/*
 * Five comment filter choices, valued 0 through 4 in declaration order.
 */
namespace GALBERIX.ISQM.Domain.Comment
{
    public enum CommentMentionsFilter
    {
        All,
        Authored,
        AuthoredWithMentions,
        None,
        Mentioned
    }
}

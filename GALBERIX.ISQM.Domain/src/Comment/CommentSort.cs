/*
 * Two orders by posting time; PostedOnDescending is 0, so an unset value sorts newest first.
 */
namespace GALBERIX.ISQM.Domain.Comment
{
    public enum CommentSort
    {
        PostedOnDescending,
        PostedOnAscending
    }
}

/*
 * Gives one object's open-comment count, keyed by object ID and category.
 */
using System;

namespace GALBERIX.ISQM.Domain.Comment.Read.Optimized
{
    public class ReadAllCommentCount
    {
        public Guid ObjectID { get; set; }
        public CommentObjectCategory Category { get; set; }
        public int OpenCommentCount { get; set; }
    }
}

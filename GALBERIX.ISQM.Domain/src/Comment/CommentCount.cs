/*
 * Pairs a comment count with the object and category it counts.
 */
using System;

namespace GALBERIX.ISQM.Domain.Comment
{
    public class CommentCount
    {
        public int Count { get; set; }

        public Guid ObjectID { get; set; }

        public CommentObjectCategory Category { get; set; }
    }
}

/*
 * Groups every comment thread for one object under its ID, category and title, along with a user
 * ID.
 */
using System;
using System.Collections.Generic;

namespace GALBERIX.ISQM.Domain.Comment.Read
{
    public class ReadFullComments
    {
        public Guid ObjectID { get; set; }

        public CommentObjectCategory Category { get; set; }

        public string Title { get; set; }

        public Guid UserID { get; set; }

        public IEnumerable<ReadComment> Comments { get; set; }
    }
}

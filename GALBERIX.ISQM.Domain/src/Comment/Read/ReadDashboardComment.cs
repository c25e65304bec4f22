/*
 * Flattened comment for a dashboard list. It drops replies, mentions and resolution details. It
 * adds the object's name, a link and a title for display.
 */
using System;

namespace GALBERIX.ISQM.Domain.Comment.Read
{
    public class ReadDashboardComment
    {
        public Guid ID { get; set; }

        public CommentState State { get; set; }

        public string Content { get; set; }

        public Guid ObjectID { get; set; }

        public CommentObjectCategory Category { get; set; }

        public Guid UserID { get; set; }

        public string UserName { get; set; }

        public DateTime PostedOn { get; set; }

        // Dashboard-specific data
        public string ObjectName { get; set; }
        public string CommentUrl { get; set; }
        public string Title { get; set; }
    }
}

/*
 * Read model of a reply: the stored Reply fields plus the author's display name, nested under
 * ReadComment.Replies.
 */
using System;
using System.Collections.Generic;

namespace GALBERIX.ISQM.Domain.Comment.Read
{
    public class ReadReply
    {
        public Guid ID { get; set; }

        public Guid ParentCommentID { get; set; }

        public Guid ObjectID { get; set; }

        public string Content { get; set; }

        public Guid UserID { get; set; }

        public string UserName { get; set; }

        public IEnumerable<Guid> AtMentions { get; set; }

        public DateTime PostedOn { get; set; }
    }
}

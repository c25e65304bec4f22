/*
 * Stored reply to a comment, tied to its parent comment and object, with author, text, mentions
 * and posting time.
 */
using System;
using System.Collections.Generic;

namespace GALBERIX.ISQM.Domain.Comment
{
    public class Reply
    {
        public Guid ID { get; set; }

        public Guid ParentCommentID { get; set; }

        public Guid ObjectID { get; set; }

        public string Content { get; set; }

        public Guid UserID { get; set; }

        public IEnumerable<Guid> AtMentions { get; set; }

        public DateTime PostedOn { get; set; }
    }
}

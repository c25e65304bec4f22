/*
 * Carries edits to a comment, including its state and resolution fields. It mirrors Comment except
 * for the author's UserID, which it does not carry.
 */
using System;
using System.Collections.Generic;

namespace GALBERIX.ISQM.Domain.Comment.Update
{
    public class UpdateComment
    {
        public Guid ID { get; set; }

        public CommentState State { get; set; }

        public DateTime? ResolvedOn { get; set; }

        public Guid? ResolvedBy { get; set; }

        public string Content { get; set; }

        public Guid ObjectID { get; set; }

        public CommentObjectCategory Category { get; set; }

        public IEnumerable<Guid> AtMentions { get; set; }

        public DateTime PostedOn { get; set; }
    }
}

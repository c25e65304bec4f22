/*
 * Read model of a comment: the stored Comment fields plus display names for the author and the
 * resolver, with the comment's replies nested inside.
 */
using System;
using System.Collections.Generic;

namespace GALBERIX.ISQM.Domain.Comment.Read
{
    public class ReadComment
    {
        public Guid ID { get; set; }

        public CommentState State { get; set; }

        public DateTime? ResolvedOn { get; set; }

        public Guid? ResolvedBy { get; set; }

        /// <summary>
        /// Display name matching ResolvedBy; it sits beside the ID rather than replacing it.
        /// </summary>
        public string ResolvedByUserName { get; set; }

        public string Content { get; set; }

        public Guid ObjectID { get; set; }

        public CommentObjectCategory Category { get; set; }

        public Guid UserID { get; set; }

        public string UserName { get; set; }

        public IEnumerable<Guid> AtMentions { get; set; }

        public DateTime PostedOn { get; set; }

        /// <summary>
        /// Replies are carried inside their comment, so one ReadComment holds a whole thread.
        /// </summary>
        public IEnumerable<ReadReply> Replies { get; set; }
    }
}

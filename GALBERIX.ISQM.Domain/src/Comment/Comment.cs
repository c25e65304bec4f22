/*
 * Models a stored comment on one object, with its resolution state, author, mentioned user IDs and
 * posting time.
 */
using System;
using System.Collections.Generic;

namespace GALBERIX.ISQM.Domain.Comment
{
    public class Comment
    {
        public Guid ID { get; set; }

        public CommentState State { get; set; }

        /// <summary>
        /// Nullable like ResolvedBy; nothing in this type keeps them in step with State.
        /// </summary>
        public DateTime? ResolvedOn { get; set; }

        public Guid? ResolvedBy { get; set; }

        public string Content { get; set; }

        public Guid ObjectID { get; set; }

        public CommentObjectCategory Category { get; set; }

        public Guid UserID { get; set; }

        public IEnumerable<Guid> AtMentions { get; set; }

        public DateTime PostedOn { get; set; }
    }
}

/*
 * Holds a comment posted on the item named by ObjectId, with a state byte, an optional category,
 * resolution details and its replies.
 */
using System;
using System.Collections.Generic;

#nullable disable

namespace GALBERIX.ISQM.Data.DTOModels
{
    public class Comment
    {
        public Comment()
        {
            // Replies starts as an empty set, so a new comment can take replies without a null
            // check.
            Replies = new HashSet<Reply>();
        }

        public Guid Id { get; set; }
        public byte State { get; set; }
        public DateTime? ResolvedOn { get; set; }
        public Guid? ResolvedBy { get; set; }
        public string Content { get; set; }
        public Guid ObjectId { get; set; }
        public byte? Category { get; set; }
        public Guid UserId { get; set; }
        public DateTime PostedOn { get; set; }

        public virtual ICollection<Reply> Replies { get; set; }
    }
}

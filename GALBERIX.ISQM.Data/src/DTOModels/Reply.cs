/*
 * Holds one reply under a parent Comment, with its own ObjectId, content, author user id and
 * posting time.
 */
using System;

#nullable disable

namespace GALBERIX.ISQM.Data.DTOModels
{
    public class Reply
    {
        public Guid Id { get; set; }
        public Guid ParentCommentId { get; set; }
        public Guid ObjectId { get; set; }
        public string Content { get; set; }
        public Guid UserId { get; set; }
        public DateTime PostedOn { get; set; }

        public virtual Comment ParentComment { get; set; }
    }
}

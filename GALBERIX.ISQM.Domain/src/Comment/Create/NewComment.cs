/*
 * Carries the input to post a top-level comment: its text, target object and category, and the IDs
 * of mentioned users.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace GALBERIX.ISQM.Domain.Comment.Create
{
    public class NewComment
    {
        public string Content { get; set; }

        public Guid ObjectID { get; set; }

        public CommentObjectCategory Category { get; set; }

        public IEnumerable<Guid> AtMentions { get; set; }
    }
}

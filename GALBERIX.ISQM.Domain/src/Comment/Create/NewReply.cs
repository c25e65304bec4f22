/*
 * Carries the input to post a reply: parent comment, object, text and mentioned user IDs; unlike
 * NewComment it has no category.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace GALBERIX.ISQM.Domain.Comment.Create
{
    public class NewReply
    {
        public Guid ParentCommentID { get; set; }

        public Guid ObjectID { get; set; }

        public string Content { get; set; }

        public IEnumerable<Guid> AtMentions { get; set; }
    }
}

/*
 * Carries a reply edit by ID; only the text and mentions can change.
 */
using System;
using System.Collections.Generic;

namespace GALBERIX.ISQM.Domain.Comment.Update
{
    public class UpdateReply
    {
        public Guid ID { get; set; }

        public string Content { get; set; }

        public IEnumerable<Guid> AtMentions { get; set; }
    }
}

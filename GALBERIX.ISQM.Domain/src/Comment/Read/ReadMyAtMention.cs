/*
 * Describes one mention of the reader in a comment, with the thread ID, poster, content, time and
 * link.
 */
using System;

namespace GALBERIX.ISQM.Domain.Comment.Read
{
    public class ReadMyAtMention
    {
        public string Title { get; set; }
        public Guid ID { get; set; }
        public Guid ThreadID { get; set; }

        /// <summary>
        /// These three are nullable, so a mention may lack an object, state or category.
        /// </summary>
        public Guid? ObjectID { get; set; }
        public CommentState? State { get; set; }
        public CommentObjectCategory? Category { get; set; }
        public Guid UserID { get; set; }
        public string UserName { get; set; }
        public DateTime PostedOn { get; set; }
        public string Content { get; set; }
        public string Url { get; set; }
    }
}

/*
 * Links one mentioned user to a parent record, purely by IDs.
 */
using System;

namespace GALBERIX.ISQM.Domain.Comment
{
    public class AtMention
    {
        public Guid ID { get; set; }
        public Guid ParentID { get; set; }
        public Guid UserID { get; set; }
    }
}

/*
 * Offers one candidate for an at-mention as an ID and a display name.
 */
using System;

namespace GALBERIX.ISQM.Domain.Comment
{
    public class AtMentionSuggestion
    {
        public Guid ID { get; set; }

        public string Name { get; set; }
    }
}

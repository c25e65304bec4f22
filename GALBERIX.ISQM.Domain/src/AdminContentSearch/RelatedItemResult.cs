/*
 * Bundles related-item rows with the item types offered as filters, both as sequences.
 */
using System.Collections.Generic;

namespace GALBERIX.ISQM.Domain.AdminContentSearch
{
    public class RelatedItemResult
    {
        public IEnumerable<ItemType> Filters { get; set; }
        public IEnumerable<RelatedItemRow> RelatedItems { get; set; }
    }
}

/*
 * Pairs an item's Guid with its Name, a minimal key and label record.
 */
using System;

namespace GALBERIX.ISQM.Domain.Import
{
    public class ExistingItem
    {
        public Guid ItemID { get; set; }
        public String Name { get; set; }
    }
}

/*
 * Pairs an item ID with its display name, for one search hit.
 */
using System;

namespace GALBERIX.ISQM.Domain.AdminContentSearch
{
    public class ListItem
    {
        public Guid ItemID { get; set; }

        public string Name { get; set; }
    }
}

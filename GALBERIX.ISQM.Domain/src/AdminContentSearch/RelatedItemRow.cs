/*
 * Describes one related item for display: its ID, type as an enum and as a separate text label,
 * name, description, owners and latest activity time.
 */
using System;
using System.Collections.Generic;

namespace GALBERIX.ISQM.Domain.AdminContentSearch
{
    public class RelatedItemRow
    {
        public Guid ID { get; set; }
        /// <summary>
        /// Kept beside Type; nothing in this type derives the label from the enum.
        /// </summary>
        public string TypeLabel { get; set; }
        public ItemTypeEnum Type { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public IEnumerable<Owner> Owners { get; set; }
        public DateTime LastActivityDateTime { get; set; }
    }
}

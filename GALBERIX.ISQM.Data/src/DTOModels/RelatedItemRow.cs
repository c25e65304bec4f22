/*
 * Combines a related item with one owner in a single row. The item part has its id, its type as an
 * ItemTypeEnum with a label, its name and its description. The owner part has the id, a primary
 * flag, display name, email and last activity time.
 */
using System;

#nullable disable

namespace GALBERIX.ISQM.Data.DTOModels
{
    public class RelatedItemRow
    {
        public Guid ID { get; set; }
        public string TypeLabel { get; set; }
        public GALBERIX.ISQM.Domain.ItemTypeEnum Type { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public Guid OwnerID { get; set; }
        public bool IsPrimary { get; set; }
        public string DisplayName { get; set; }
        public string Email { get; set; }
        public DateTime LastActivityDateTime { get; set; }
    }
}

using System;

namespace GALBERIX.ISQM.Domain.Report
{
    /// <summary>
    /// Lightweight item shown alongside a report row. Type tells which kind of item ID refers to.
    /// </summary>
    public class AssociatedItem
    {
        /// <summary>
        /// Unique identifier for the item
        /// </summary>
        public Guid ID { get; set; }

        /// <summary>
        /// The name of item.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The description of item.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// The type of item.
        /// </summary>
        public ItemTypeEnum Type { get; set; }
    }
}

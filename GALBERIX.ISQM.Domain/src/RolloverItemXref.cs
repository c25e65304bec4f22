using System;

namespace GALBERIX.ISQM.Domain
{
    /// <summary>
    /// Links an item to the item it was rolled over to. The two types may differ, so each end
    /// carries its own type.
    /// </summary>
    public class RolloverItemXref
    {
        public string Name { get; set; }
        /// <summary>
        /// Item being rolled over
        /// </summary>
        public Guid FromID { get; set; }
        /// <summary>
        /// Item being rolled over to
        /// </summary>
        public Guid ToID { get; set; }
        /// <summary>
        /// Item type being rolled over
        /// </summary>
        public ItemTypeEnum FromType { get; set; }
        /// <summary>
        /// Item type being rolled over to
        /// </summary>
        public ItemTypeEnum ToType { get; set; }
    }
}

/*
 * Pairs an ItemTypeEnum value with a display label.
 */
namespace GALBERIX.ISQM.Domain
{
    public class ItemType
    {
        public ItemTypeEnum Type { get; set; }
        public string Label { get; set; }
    }
}

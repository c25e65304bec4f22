/*
 * Describes one bar graph segment: a label, a string value, an object type and an optional item
 * id.
 */
namespace GALBERIX.ISQM.Domain
{
    using System;

    public class BarGraphSegment
    {
        public string Label { get; set; }
        public string Value { get; set; }
        public BarGraphSegmentObjectTypeEnum ObjectType { get; set; }
        public Guid? ItemID { get; set; }
    }
}

using System;

namespace GALBERIX.ISQM.Domain.Export
{
    /// <summary>
    /// One link between two items, each end given by its type, its identifier (a component's
    /// Number) and its name.
    /// </summary>
    public class ExportItemRelationship
    {
        public Guid ID { get; set; }
        public string SourceType { get; set; }
        public string SourceID { get; set; }
        public string SourceName { get; set; }
        public string TargetType { get; set; }
        public string TargetID { get; set; }
        public string TargetName { get; set; }
    }
}

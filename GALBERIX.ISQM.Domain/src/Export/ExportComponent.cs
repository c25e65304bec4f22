using System;

namespace GALBERIX.ISQM.Domain.Export
{
    /// <summary>
    /// A component flattened for export; components are known by their Number rather than an
    /// identifier.
    /// </summary>
    public class ExportComponent
    {
        public Guid ID { get; set; }
        public int Number { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Owners { get; set; }
        /// <summary>
        /// Related items are joined into display strings.
        /// </summary>
        public string RelatedObjectiveNames { get; set; }
        public string RelatedComponentActivityNames { get; set; }
        public string RelatedRequirementNames { get; set; }
        public string RelatedFindingNames { get; set; }

        public string CreatedBy { get; set; }
        public DateTime? CreatedDate { get; set; }
        public string LastModifiedBy { get; set; }
        public DateTime? LastModifiedDate { get; set; }
        public string LinkToItemDetailPage { get; set; }
    }
}

using System;

namespace GALBERIX.ISQM.Domain.Export
{
    /// <summary>
    /// An objective flattened for export, named by its component rather than by ID.
    /// </summary>
    public class ExportObjective
    {
        public Guid ID { get; set; }
        public string Identifier { get; set; }
        public string ComponentName { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Owners { get; set; }
        /// <summary>
        /// Standards with their citations, and the related items, are joined into display strings.
        /// </summary>
        public string StandardCitations { get; set; }
        public string RelatedRiskNames { get; set; }
        public string RelatedFindingNames { get; set; }

        public string CreatedBy { get; set; }
        public DateTime? CreatedDate { get; set; }
        public string LastModifiedBy { get; set; }
        public DateTime? LastModifiedDate { get; set; }
        public string LinkToItemDetailPage { get; set; }
    }
}

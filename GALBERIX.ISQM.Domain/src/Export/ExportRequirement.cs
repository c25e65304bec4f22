using System;

namespace GALBERIX.ISQM.Domain.Export
{
    /// <summary>
    /// A requirement flattened for export, named by its component rather than by ID.
    /// </summary>
    public class ExportRequirement
    {
        public Guid ID { get; set; }
        public string Identifier { get; set; }
        public string ComponentName { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Owners { get; set; }
        /// <summary>
        /// Standards with their citations, and the related responses, are joined into display
        /// strings.
        /// </summary>
        public string StandardCitations { get; set; }
        public string RelatedResponseNames { get; set; }

        public string CreatedBy { get; set; }
        public DateTime? CreatedDate { get; set; }
        public string LastModifiedBy { get; set; }
        public DateTime? LastModifiedDate { get; set; }
        public string LinkToItemDetailPage { get; set; }
    }
}

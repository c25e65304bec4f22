/*
 * Flattened export form of a response. Related risks, requirements, tests and findings are name
 * strings, implementation and deactivation dates are text, and the type, frequency, automation and
 * prevention classifications are strings. Audit fields and a detail-page link close the record.
 */
using System;

namespace GALBERIX.ISQM.Domain.Export
{
    public class ExportResponse
    {
        public Guid ID { get; set; }
        public string Identifier { get; set; }
        public string RelatedRiskNames { get; set; }
        public string RelatedRequirementNames { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Owners { get; set; }
        public string ResponseType { get; set; }
        public string ResponseDetails { get; set; }
        /// <summary>
        /// The only bool in this class; the response report row carries the same value as text.
        /// </summary>
        public bool IsSpecificResponse { get; set; }
        /// <summary>
        /// Unlike CreatedDate, the implementation and deactivation dates are strings and must be
        /// formatted before export.
        /// </summary>
        public string ImplementationDate { get; set; }
        public string ImplementationReason { get; set; }
        public string InformationProducedBySystem { get; set; }
        public string InformationSystem { get; set; }
        public string Frequency { get; set; }
        public string AutomationType { get; set; }
        public string PreventionType { get; set; }
        public string ExternalDocumentReference { get; set; }
        public string DeactivationDate { get; set; }
        public string DeactivationReason { get; set; }
        public string RelatedTestNames { get; set; }
        public string RelatedFindingNames { get; set; }
        public string CreatedBy { get; set; }
        public DateTime? CreatedDate { get; set; }
        public string LastModifiedBy { get; set; }
        public DateTime? LastModifiedDate { get; set; }
        public string LinkToItemDetailPage { get; set; }
    }
}

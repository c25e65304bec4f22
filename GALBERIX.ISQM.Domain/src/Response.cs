/*
 * Describes a response to risks in an evaluation period: name, identifier and text, response type
 * and details, an external document reference, a specific-response flag, implementation and
 * optional deactivation dates with reasons, system and frequency details, optional automation and
 * prevention types, owners and links to risks, requirements, tests and findings.
 */
namespace GALBERIX.ISQM.Domain
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;

    /// <summary>
    /// Response to risks
    /// </summary>
    public class Response : BaseMetadata
    {
        [Required]
        public Guid ID { get; set; }

        /// <summary>
        /// Spelled EvaluationPeriodId here, unlike EvaluationPeriodID on other entities, so code
        /// that binds or maps by exact name must use this casing.
        /// </summary>
        [Required]
        public Guid EvaluationPeriodId { get; set; }

        [Required]
        [MaxLength(200)]
        public string Name { get; set; }

        [Required]
        [MaxLength(50)]
        public string Identifier { get; set; }

        public string Description { get; set; }

        [Required]
        public ResponseTypeEnum ResponseType { get; set; }

        [Required]
        public string ResponseDetails { get; set; }

        public string ExternalDocumentReference { get; set; }

        [Required]
        public bool IsSpecificResponse { get; set; }

        [Required]
        public DateTime ImplementationDate { get; set; }

        [Required]
        public string ImplementationReason { get; set; }

        /// <summary>
        /// Nullable, while ImplementationDate is required; nothing here checks one date against the
        /// other.
        /// </summary>
        public DateTime? DeactivationDate { get; set; }

        public string DeactivationReason { get; set; }

        public string InformationProducedBySystem { get; set; }

        public string InformationSystem { get; set; }

        public string Frequency { get; set; }

        /// <summary>
        /// Nullable enums, so null means no automation or prevention type chosen.
        /// </summary>
        public AutomationTypeEnum? AutomationType { get; set; }

        public PreventionTypeEnum? PreventionType { get; set; }

        [Required]
        public IEnumerable<Owner> Owners { get; set; }

        public IEnumerable<RelatedItem> RelatedRisks { get; set; }

        public IEnumerable<RelatedItem> RelatedRequirements { get; set; }

        public IEnumerable<RelatedItem> RelatedTests { get; set; }

        public IEnumerable<RelatedItem> RelatedFindings { get; set; }
    }
}

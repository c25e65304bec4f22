/*
 * Input to create a response within an evaluation period. It carries identity and description,
 * response type and details, and implementation and optional deactivation data. It also holds
 * information-system and frequency notes, automation and prevention kinds, owners, and links to
 * risks, requirements and findings. Unlike objectives and requirements it has no component ID.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace GALBERIX.ISQM.Domain.Create
{
    public class NewResponse
    {
        [Required]
        public Guid EvaluationPeriodID { get; set; }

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
        /// Deactivation date and reason are both optional, and nothing here checks one against the
        /// other.
        /// </summary>
        public DateTime? DeactivationDate { get; set; }
        public string DeactivationReason { get; set; }
        public string InformationProducedBySystem { get; set; }
        public string InformationSystem { get; set; }
        public string Frequency { get; set; }

        /// <summary>
        /// Nullable, so these two may be left unset, unlike the required ResponseType.
        /// </summary>
        public AutomationTypeEnum? AutomationType { get; set; }
        public PreventionTypeEnum? PreventionType { get; set; }

        [Required]
        public IEnumerable<NewOwner> Owners { get; set; }

        /// <summary>
        /// The three related lists are optional and may be null.
        /// </summary>
        public IEnumerable<NewRelatedItem> RelatedRisks { get; set; }

        public IEnumerable<NewRelatedItem> RelatedRequirements { get; set; }

        public IEnumerable<NewRelatedItem> RelatedFindings { get; set; }
    }
}

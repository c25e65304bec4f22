using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

using GALBERIX.ISQM.Domain.Update;

namespace GALBERIX.ISQM.Domain.Update
{
    /// <summary>
    /// Update request for an existing response. Value-type fields marked [Required] accept their
    /// default value, so only the strings and Owners can actually fail the check.
    /// </summary>
    public class UpdateResponse : BaseMetadata
    {
        /// <summary>
        /// Unique Identifier for response
        /// </summary>
        [Required]
        public Guid ID { get; set; }

        /// <summary>
        /// Unique Identifier for evaluation period
        /// </summary>
        [Required]
        public Guid EvaluationPeriodId { get; set; }

        /// <summary>
        /// The name/title of response
        /// </summary>
        [Required]
        [MaxLength(200)]
        public string Name { get; set; }

        /// <summary>
        /// The identifier for response
        /// </summary>
        [Required]
        [MaxLength(50)]
        public string Identifier { get; set; }

        /// <summary>
        /// The description of response
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// The response type
        /// </summary>
        [Required]
        public ResponseTypeEnum ResponseType { get; set; }

        /// <summary>
        /// The response details
        /// </summary>
        [Required]
        public string ResponseDetails { get; set; }

        /// <summary>
        /// The external document name or url details.
        /// </summary>
        public string ExternalDocumentReference { get; set; }

        /// <summary>
        /// Is response specific response
        /// </summary>
        [Required]
        public bool IsSpecificResponse { get; set; }

        /// <summary>
        /// Implementation date
        /// </summary>
        [Required]
        public DateTime ImplementationDate { get; set; }

        /// <summary>
        /// Implementation reason
        /// </summary>
        [Required]
        public string ImplementationReason { get; set; }

        /// <summary>
        /// Deactivation date
        /// </summary>
        public DateTime? DeactivationDate { get; set; }

        /// <summary>
        /// Deactivation reason
        /// </summary>
        public string DeactivationReason { get; set; }

        /// <summary>
        /// The information produced by system.
        /// </summary>
        public string InformationProducedBySystem { get; set; }

        /// <summary>
        /// The name of the information system(s) used by the Response.
        /// </summary>
        public string InformationSystem { get; set; }

        /// <summary>
        /// The frequency with which the Response occurs.
        /// </summary>
        public string Frequency { get; set; }

        /// <summary>
        /// The automation type for the control.
        /// </summary>
        public AutomationTypeEnum? AutomationType { get; set; }

        /// <summary>
        /// The prevention type for the control.
        /// </summary>
        public PreventionTypeEnum? PreventionType { get; set; }

        /// <summary>
        /// Collection of Owners to Add
        /// </summary>
        [Required]
        public IEnumerable<Owner> Owners { get; set; }

        /// <summary>
        /// Related Risks
        /// </summary>
        public IEnumerable<UpdateRelatedItem> RelatedRisks { get; set; }

        /// <summary>
        /// Related Requirements
        /// </summary>
        public IEnumerable<UpdateRelatedItem> RelatedRequirements { get; set; }

        /// <summary>
        /// Related Findings
        /// </summary>
        public IEnumerable<UpdateRelatedItem> RelatedFindings { get; set; }
    }
}

/*
 * Carries one response as read for import, validated by data annotations and mapped by
 * MappingProfiles onto a NewResponse. Validation rejects null or blank Name, ResponseDetails and
 * ImplementationReason, and a null Owners list.
 */
using GALBERIX.ISQM.Domain.Create;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace GALBERIX.ISQM.Domain.Import
{
    public class ImportResponse
    {
        /// <summary>
        /// These names have no validation attribute and may be null.
        /// </summary>
        public string RiskName { get; set; }
        public string RequirementName { get; set; }
        [Required, MaxLength(200)]
        public string Name { get; set; }
        public string Description { get; set; }
        [Required]
        public IEnumerable<NewOwner> Owners { get; set; }
        /// <summary>
        /// ResponseType is a non-nullable int, so Required is met even when input omits it and it
        /// stays 0; IsSpecificResponse (false) and ImplementationDate (DateTime.MinValue) behave
        /// the same way.
        /// </summary>
        [Required]
        public int ResponseType { get; set; }
        public string InformationProducedBySystem { get; set; }
        public string InformationSystem { get; set; }
        public string Frequency { get; set; }
        /// <summary>
        /// AutomationType defaults to 0 when absent, while PreventionType is nullable and keeps
        /// absence as null.
        /// </summary>
        public int AutomationType { get; set; }
        public int? PreventionType { get; set; }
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
        /// The deactivation fields are optional and may be null.
        /// </summary>
        public DateTime? DeactivationDate { get; set; }
        public string DeactivationReason { get; set; }
        public IEnumerable<NewRelatedItem> RelatedRisks { get; set; }
        public IEnumerable<NewRelatedItem> RelatedRequirements { get; set; }
    }
}

/*
 * Carries one risk as read for import, validated by data annotations and mapped by MappingProfiles
 * onto a NewRisk. Its required fields are the activity name, risk level, name, rationale,
 * identification date and reason, and owners.
 */
using GALBERIX.ISQM.Domain.Create;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace GALBERIX.ISQM.Domain.Import
{
    public class ImportRisk
    {
        public string ResponseName { get; set; }
        [Required]
        public string ComponentActivityName { get; set; }
        public string ObjectiveName { get; set; }
        /// <summary>
        /// A Guid is a value type, so Required cannot fail here; an omitted value arrives as
        /// Guid.Empty. The same holds for IdentificationDate.
        /// </summary>
        [Required]
        public Guid RiskLevelID { get; set; }
        /// <summary>
        /// The residual level is optional and stays null when absent.
        /// </summary>
        public Guid? ResidualRiskLevelID { get; set; }
        [Required, MaxLength(200)]
        public string Name { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Occurrence and effect are each held twice, as an int and as an optional Guid, and no
        /// attribute ties one to the other.
        /// </summary>
        public int PossibilityOfOccurrence { get; set; }
        public int SignificanceOfEffect { get; set; }
        public Guid? PossibilityOfOccurrenceID { get; set; }
        public Guid? SignificanceOfEffectID { get; set; }
        [Required]
        public string AssessmentRationale { get; set; }
        [Required]
        public DateTime IdentificationDate { get; set; }
        [Required]
        public string IdentificationReason { get; set; }
        public DateTime? DeactivationDate { get; set; }
        public string DeactivationReason { get; set; }
        /// <summary>
        /// Unlike the other import types, Owners is a virtual ICollection; Required still rejects
        /// only null.
        /// </summary>
        [Required]
        public virtual ICollection<NewOwner> Owners { get; set; }
    }
}

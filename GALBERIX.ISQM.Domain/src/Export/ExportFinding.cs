/*
 * Flattened, text-only form of a finding for export. Enum and boolean fields that are typed on
 * NewFinding appear here as strings, and owners, reviewers and related items are each reduced to a
 * single string of names. Audit fields record who created and last changed the finding, and
 * LinkToItemDetailPage holds a link to its detail page.
 */
using System;

namespace GALBERIX.ISQM.Domain.Export
{
    public class ExportFinding
    {
        public Guid ID { get; set; }
        public string Identifier { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Status { get; set; }
        public string Nature { get; set; }
        public string Evaluation { get; set; }
        /// <summary>
        /// The nullable booleans of NewFinding become strings here, so a missing answer can be
        /// written differently from false.
        /// </summary>
        public string RemediateFinding { get; set; }
        public string Magnitude { get; set; }
        public string OtherFactors { get; set; }
        public string CompensatingResponses { get; set; }
        public string OtherInformation { get; set; }

        public string DeficiencyType { get; set; }
        public string PrimaryFactors { get; set; }
        public string SecondaryFactors { get; set; }
        public string RelevantInformation { get; set; }
        public string DiscreteObservations { get; set; }

        public string RemediationDescription { get; set; }
        public string RemediationOwner { get; set; }
        public string RemediationPlanExecuted { get; set; }
        public string RemediationPlanChanges { get; set; }
        public string RemediationTestDesignEffectiveness { get; set; }
        public string RemediationTestOperatingEffectiveness { get; set; }
        public string RemediationTestAdditionalInformation { get; set; }

        /// <summary>
        /// RemediationFailureComments has no counterpart on NewFinding.
        /// </summary>
        public string RemediationFailureComments { get; set; }


        public string Owners { get; set; }
        public string Reviewers { get; set; }
        public string RelatedObjectiveNames { get; set; }
        public string RelatedResponseNames { get; set; }
        public string RelatedRiskNames { get; set; }
        public string RelatedComponentNames { get; set; }
        public string RelatedTestNames { get; set; }

        public string CreatedBy { get; set; }
        /// <summary>
        /// The audit dates stay DateTime? and may be null.
        /// </summary>
        public DateTime? CreatedDate { get; set; }
        public string LastModifiedBy { get; set; }
        public DateTime? LastModifiedDate { get; set; }

        public string LinkToItemDetailPage { get; set; }
    }
}

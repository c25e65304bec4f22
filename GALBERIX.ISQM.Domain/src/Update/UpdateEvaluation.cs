/*
 * Update payload for an evaluation as at a date. It tracks three parts, components, operational
 * and Soqm, and each has an evaluated flag and an optional date. The operational and Soqm parts
 * also have conclusions, exception text and evaluator lists.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace GALBERIX.ISQM.Domain.Update
{
    public class UpdateEvaluation : BaseMetadata
    {
        [Required]
        public Guid ID { get; set; }

        [Required]
        public string Name { get; set; }

        [Required]
        public Guid EvaluationPeriodID { get; set; }

        [Required]
        public DateTime AsAtDate { get; set; }

        [Required]
        public bool ComponentsEvaluated { get; set; }

        [Required]
        public bool OperationalEvaluated { get; set; }

        [Required]
        public bool SoqmEvaluated { get; set; }
        
        /// <summary>
        /// Nullable, so an evaluation can be saved with no operational conclusion.
        /// </summary>
        public ReasonableAssuranceEnum? OperationalConclusion { get; set; }

        public string OperationalExceptions { get; set; }

        public ReasonableAssuranceEnum? SoqmConclusion { get; set; }

        public string SoqmExceptions { get; set; }

        public IEnumerable<UpdateEvaluator> OperationalEvaluators { get; set; }

        public IEnumerable<UpdateEvaluator> SoQMEvaluators { get; set; }

        /// <summary>
        /// Per-component results, each an UpdateEvaluationComponent.
        /// </summary>
        public IEnumerable<UpdateEvaluationComponent> EvaluationComponents { get; set; }

        /// <summary>
        /// These dates are nullable but the matching flags are not, so a flag can be true with no
        /// date recorded.
        /// </summary>
        public DateTime? ComponentsEvaluatedDate { get; set; }

        public DateTime? OperationalEvaluatedDate { get; set; }

        public DateTime? SoqmEvaluatedDate { get; set; }
    }
}

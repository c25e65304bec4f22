/*
 * Describes one evaluation in an evaluation period as at a given date. It tracks three parts,
 * components, operational and SoQM, each with a required evaluated flag and an optional date;
 * operational and SoQM also carry a nullable conclusion, exception text and evaluators, while
 * component results sit in EvaluationComponents.
 */
namespace GALBERIX.ISQM.Domain
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;

    public class Evaluation : BaseMetadata
    {
        [Required]
        public Guid ID { get; set; }

        [Required]
        public Guid EvaluationPeriodID { get; set; }

        [Required]
        public string Name { get; set; }

        [Required]
        public DateTime AsAtDate { get; set; }

        /// <summary>
        /// These flags and the matching nullable date fields are separate values, and nothing here
        /// keeps them in step.
        /// </summary>
        [Required]
        public bool ComponentsEvaluated { get; set; }

        [Required]
        public bool OperationalEvaluated { get; set; }

        [Required]
        public bool SoqmEvaluated { get; set; }

        public ReasonableAssuranceEnum? OperationalConclusion { get; set; }

        public string OperationalExceptions { get; set; }

        public ReasonableAssuranceEnum? SoqmConclusion { get; set; }

        public string SoqmExceptions { get; set; }

        public IEnumerable<Evaluator> OperationalEvaluators { get; set; }

        public IEnumerable<Evaluator> SoQMEvaluators { get; set; }

        public IEnumerable<EvaluationComponent> EvaluationComponents { get; set; }

        public DateTime? ComponentsEvaluatedDate { get; set; }

        public DateTime? OperationalEvaluatedDate { get; set; }

        public DateTime? SoqmEvaluatedDate { get; set; }
    }
}

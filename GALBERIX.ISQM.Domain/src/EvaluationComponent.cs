/*
 * Holds one component's results within an evaluation: conclusions and exception text for
 * objectives, risks, responses and tests, a deficiencies conclusion, an overall conclusion, lists
 * of completed and incomplete deficiencies and findings, summary flags and the evaluators.
 */
namespace GALBERIX.ISQM.Domain
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;

    public class EvaluationComponent : BaseMetadata
    {
        [Required]
        public Guid ID { get; set; }

        [Required]
        public Guid EvaluationID { get; set; }

        [Required]
        public Guid ComponentID { get; set; }

        [Required]
        public string ComponentName { get; set; }

        public Guid? UserID { get; set; }

        /// <summary>
        /// Area conclusions use ComponentEvaluatorAnswerEnum while ComponentConclusion uses
        /// ReasonableAssuranceEnum; all are nullable, so null means no answer is set.
        /// </summary>
        public ComponentEvaluatorAnswerEnum? QualityObjectivesConclusion { get; set; }

        public string ObjectivesExceptions { get; set; }

        public ComponentEvaluatorAnswerEnum? RisksConclusion { get; set; }

        public string RisksExceptions { get; set; }

        public ComponentEvaluatorAnswerEnum? ResponsesConclusion { get; set; }

        public string ResponsesExceptions { get; set; }

        public ComponentEvaluatorAnswerEnum? TestsConclusion { get; set; }

        public string TestsExceptions { get; set; }

        /// <summary>
        /// Unlike the four areas above, deficiencies have no exceptions string of their own.
        /// </summary>
        public ComponentEvaluatorAnswerEnum? DeficienciesConclusion { get; set; }

        public ReasonableAssuranceEnum? ComponentConclusion { get; set; }

        public IEnumerable<RelatedItem> CompletedDeficiencies { get; set; }

        public IEnumerable<RelatedItem> IncompleteDeficiencies { get; set; }

        public IEnumerable<RelatedItem> Findings { get; set; }

        /// <summary>
        /// These four bools are set independently; nothing in this class derives them from
        /// CompletedDeficiencies, IncompleteDeficiencies or Findings, so whoever fills them must
        /// keep them consistent.
        /// </summary>
        public bool NoFindingsOrDeficiencies { get; set; }

        public bool HasIncompleteDeficiencies { get; set; }

        public bool HasCompletedDeficiencies { get; set; }

        public bool HasFindings { get; set; }

        [Required]
        public bool ComponentEvaluated { get; set; }

        public string ConclusionExceptions { get; set; }

        public IEnumerable<Evaluator> Evaluators { get; set; }
    }
}

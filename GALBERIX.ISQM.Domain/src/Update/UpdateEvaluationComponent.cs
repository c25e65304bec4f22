/*
 * Update payload for one component's result within an evaluation. It holds conclusions with
 * exception text for objectives, risks, responses and tests, a deficiencies conclusion, an overall
 * component conclusion, flags about findings and deficiencies, and the component's evaluators.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System;

namespace GALBERIX.ISQM.Domain.Update
{
    public class UpdateEvaluationComponent : BaseMetadata
    {
        [Required]
        public Guid ID { get; set; }

        [Required]
        public Guid EvaluationID { get; set; }

        [Required]
        public Guid ComponentID { get; set; }

        /// <summary>
        /// Holds the component's name next to its ID.
        /// </summary>
        [Required]
        public string ComponentName { get; set; }

        /// <summary>
        /// Optional, since only the evaluation and component IDs are required.
        /// </summary>
        public Guid? UserID { get; set; }

        public ComponentEvaluatorAnswerEnum? QualityObjectivesConclusion { get; set; }

        public string ObjectivesExceptions { get; set; }

        public ComponentEvaluatorAnswerEnum? RisksConclusion { get; set; }

        public string RisksExceptions { get; set; }

        public ComponentEvaluatorAnswerEnum? ResponsesConclusion { get; set; }

        public string ResponsesExceptions { get; set; }

        public ComponentEvaluatorAnswerEnum? TestsConclusion { get; set; }

        public string TestsExceptions { get; set; }

        /// <summary>
        /// Unlike the other area conclusions, deficiencies has no matching exceptions text.
        /// </summary>
        public ComponentEvaluatorAnswerEnum? DeficienciesConclusion { get; set; }

        /// <summary>
        /// Uses a different enum from the per-area conclusions above.
        /// </summary>
        public ReasonableAssuranceEnum? ComponentConclusion { get; set; }

        public string ConclusionExceptions { get; set; }

        /// <summary>
        /// These four flags are independent booleans, and nothing here keeps them consistent with
        /// each other.
        /// </summary>
        public bool NoFindingsOrDeficiencies { get; set; }

        public bool HasIncompleteDeficiencies { get; set; }

        public bool HasCompletedDeficiencies { get; set; }

        public bool HasFindings { get; set; }

        /// <summary>
        /// A bool always meets Required, defaulting to false.
        /// </summary>
        [Required]
        public bool ComponentEvaluated { get; set; }

        public IEnumerable<UpdateEvaluator> Evaluators { get; set; }

    }
}

/*
 * Records the evaluation of one component within an evaluation and keeps a copy of the component's
 * name next to its id. Quality objectives, risks, responses and tests each have an optional
 * integer conclusion and free-text exceptions. Deficiencies have only a conclusion. An overall
 * component conclusion and exceptions follow, and boolean flags summarise the deficiency and
 * finding status.
 */
using System;

#nullable disable

namespace GALBERIX.ISQM.Data.DTOModels
{
    public class EvaluationComponent
    {
        public Guid Id { get; set; }
        public Guid EvaluationId { get; set; }
        public Guid ComponentId { get; set; }
        public string ComponentName { get; set; }
        public bool ComponentEvaluated { get; set; }
        public Guid? UserId { get; set; }
        public int? QualityObjectivesConclusion { get; set; }
        public string ObjectivesExceptions { get; set; }
        public int? RisksConclusion { get; set; }
        public string RisksExceptions { get; set; }
        public int? ResponsesConclusion { get; set; }
        public string ResponsesExceptions { get; set; }
        public int? TestsConclusion { get; set; }
        public string TestsExceptions { get; set; }
        public int? DeficienciesConclusion { get; set; }
        public int? ComponentConclusion { get; set; }
        public string ConclusionExceptions { get; set; }
        public bool HasIncompleteDeficiencies { get; set; }
        public bool HasCompletedDeficiencies { get; set; }
        public bool HasFindings { get; set; }
        /// <summary>
        /// Unlike the flags above it, this one is nullable, so it can stay unset, which is
        /// different from false.
        /// </summary>
        public bool? NoFindingsOrDeficiencies { get; set; }
        public Guid? CreatedById { get; set; }
        public DateTime? CreatedDate { get; set; }
        public Guid? LastModifiedById { get; set; }
        public DateTime? LastModifiedDate { get; set; }
    }
}

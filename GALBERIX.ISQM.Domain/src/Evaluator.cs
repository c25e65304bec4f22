/*
 * Assigns a user as an evaluator on an evaluation, optionally for one component, with primary and
 * approval flags, an approval date and the evaluation type.
 */
namespace GALBERIX.ISQM.Domain
{
    using System;
    using System.ComponentModel.DataAnnotations;

    public class Evaluator : BaseMetadata
    {
        [Required]
        public Guid ID { get; set; }

        [Required]
        public Guid UserID { get; set; }

        [Required]
        public string UserDisplayName { get; set; }

        [Required]
        public Guid EvaluationID { get; set; }

        /// <summary>
        /// A null ComponentID means the evaluator is not tied to a single component.
        /// </summary>
        public Guid? ComponentID { get; set; }

        [Required]
        public bool IsPrimary { get; set; }

        [Required]
        public bool Approved { get; set; }

        public DateTime? ApprovalDate { get; set; }

        public EvaluationTypeEnum EvaluationType { get; set; }
    }
}

/*
 * Update payload for one evaluator on an evaluation, optionally scoped to a component, with
 * primary and approval flags and an evaluation type.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace GALBERIX.ISQM.Domain.Update
{
    /// <summary>
    /// Database Table Model for a Evaluator
    /// </summary>
    public class UpdateEvaluator  : BaseMetadata 
    {
        /// <summary>
        /// Nullable, so the evaluator can be sent without an ID.
        /// </summary>
        public Guid? ID { get; set; }

        [Required]
        public Guid UserID { get; set; }

        [Required]
        public string UserDisplayName { get; set; }

        [Required]
        public Guid EvaluationID { get; set; }
        
        /// <summary>
        /// Optional, since only EvaluationID is required.
        /// </summary>
        public Guid? ComponentID { get; set; }

        [Required]
        public bool IsPrimary { get; set; }

        [Required]
        public bool Approved { get; set; }

        /// <summary>
        /// Can stay null even when Approved is true, because nothing here ties the two together.
        /// </summary>
        public DateTime? ApprovalDate { get; set; }

        public EvaluationTypeEnum EvaluationType { get; set; }
    }
}

/*
 * Assigns a user, with a stored display name, to an evaluation and can narrow that to one
 * component. It also records whether the user is primary and whether they approved, with the
 * approval date.
 */
using System;

#nullable disable

namespace GALBERIX.ISQM.Data.DTOModels
{
    public class Evaluator
    {
        public Guid Id { get; set; }
        public Guid UserId { get; set; }
        public string UserDisplayName { get; set; }
        public Guid EvaluationId { get; set; }
        /// <summary>
        /// Nullable, so an evaluator does not have to be tied to a component.
        /// </summary>
        public Guid? ComponentId { get; set; }
        public bool IsPrimary { get; set; }
        public bool Approved { get; set; }
        public DateTime? ApprovalDate { get; set; }
        public int EvaluationType { get; set; }
        public Guid? CreatedById { get; set; }
        public DateTime? CreatedDate { get; set; }
        public Guid? LastModifiedById { get; set; }
        public DateTime? LastModifiedDate { get; set; }

        public virtual Evaluation Evaluation { get; set; }
    }
}

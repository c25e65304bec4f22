/*
 * Holds one evaluation within an evaluation period, taken as at a given date, and tracks three
 * separate stages (components, operational and Soqm), each with a done flag and an optional date.
 * The operational and Soqm stages also carry an integer conclusion and free-text exceptions. The
 * evaluators assigned to it sit in the Evaluators collection, which starts empty so they can be
 * added without a null check.
 */
using System;
using System.Collections.Generic;

#nullable disable

namespace GALBERIX.ISQM.Data.DTOModels
{
    public class Evaluation
    {
        public Evaluation()
        {
            Evaluators = new HashSet<Evaluator>();
        }

        public Guid Id { get; set; }
        public string Name { get; set; }
        public Guid EvaluationPeriodId { get; set; }
        public DateTime AsAtDate { get; set; }
        public bool ComponentsEvaluated { get; set; }
        public DateTime? ComponentsEvaluatedDate { get; set; }
        public bool OperationalEvaluated { get; set; }
        public DateTime? OperationalEvaluatedDate { get; set; }
        public bool Soqmevaluated { get; set; }
        public DateTime? SoqmevaluatedDate { get; set; }
        /// <summary>
        /// Conclusions are nullable ints, so null means no conclusion has been set, as distinct
        /// from any coded value.
        /// </summary>
        public int? OperationalConclusion { get; set; }
        public string OperationalExceptions { get; set; }
        public int? Soqmconclusion { get; set; }
        public string Soqmexceptions { get; set; }
        public Guid? CreatedById { get; set; }
        public DateTime? CreatedDate { get; set; }
        public Guid? LastModifiedById { get; set; }
        public DateTime? LastModifiedDate { get; set; }
        public bool IsDeleted { get; set; }

        public virtual ICollection<Evaluator> Evaluators { get; set; }
    }
}

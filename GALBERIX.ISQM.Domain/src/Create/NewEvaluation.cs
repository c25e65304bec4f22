/*
 * Input for creating an evaluation: a required period ID, name and as-at date. Three optional
 * lists add operational evaluators, SoQM evaluators and components, and each component names its
 * own evaluators.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace GALBERIX.ISQM.Domain.Create
{
    public class NewEvaluation
    {
        [Required]
        public Guid EvaluationPeriodID { get; set; }

        [Required]
        public string Name { get; set; }

        [Required]
        public DateTime AsAtDate { get; set; }

        /// <summary>
        /// None of the three collections carries an attribute, so any of them may be null or empty.
        /// </summary>
        public IEnumerable<NewEvaluator> OperationalEvaluators { get; set; }
        public IEnumerable<NewEvaluator> SoQMEvaluators { get; set; }
        public IEnumerable<NewEvaluationComponent> EvaluationComponents { get; set; }
    }
}

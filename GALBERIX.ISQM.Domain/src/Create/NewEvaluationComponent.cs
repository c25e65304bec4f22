/*
 * Input for one component within a new evaluation. It names the component by ID and name and lists
 * the evaluators assigned to it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace GALBERIX.ISQM.Domain.Create
{
    public class NewEvaluationComponent
    {
        [Required]
        public Guid ComponentID { get; set; }

        [Required]
        public string ComponentName { get; set; }

        /// <summary>
        /// Optional, so the list may be null or empty.
        /// </summary>
        public IEnumerable<NewEvaluator> Evaluators { get; set; }
    }
}

using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace GALBERIX.ISQM.Domain.Create
{
    /// <summary>
    /// Input for creating a component. A Number of 0 asks for the next free number in the
    /// evaluation period.
    /// </summary>
    public class NewComponent
    {
        [Required]
        public Guid EvaluationPeriodID { get; set; }

        public int Number { get; set; }

        [Required]
        [MaxLength(200)]
        public string Name { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// A null list is rejected, but an empty one passes.
        /// </summary>
        [Required]
        public IEnumerable<NewOwner> Owners { get; set; }
    }
}

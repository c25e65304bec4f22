/*
 * Defines an evaluation period with a description of at most 200 characters, required start and
 * end dates marked as date values, and frozen, evaluated and rolled-forward flags.
 */
namespace GALBERIX.ISQM.Domain
{
    using System;
    using System.ComponentModel.DataAnnotations;

    public class EvaluationPeriod : BaseMetadata
    {
        public Guid ID { get; set; }

        [Required]
        [MaxLength(200)]
        public string Description { get; set; }

        /// <summary>
        /// Nothing here checks that StartDate precedes EndDate.
        /// </summary>
        [Required]
        [DataType(DataType.Date)]
        public DateTime StartDate { get; set; }

        [Required]
        [DataType(DataType.Date)]
        public DateTime EndDate { get; set; }

        public bool IsFrozen { get; set; }

        public bool Evaluated { get; set; }

        public bool HasRolledForward { get; set; }
    }
}

/*
 * Input for creating an evaluation period: a required description of up to 200 characters, and
 * required start and end dates.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace GALBERIX.ISQM.Domain.Create
{
    public class NewEvaluationPeriod
    {
        [Required]
        [MaxLength(200)]
        public string Description { get; set; }

        /// <summary>
        /// DataType.Date marks these values as dates for display and editing; no attribute here
        /// relates EndDate to StartDate.
        /// </summary>
        [Required]
        [DataType(DataType.Date)]
        public DateTime StartDate { get; set; }

        [Required]
        [DataType(DataType.Date)]
        public DateTime EndDate { get; set; }
    }
}

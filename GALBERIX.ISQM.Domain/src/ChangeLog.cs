/*
 * Records one change to an entity: its key and type, the change type, previous and current values
 * as strings, and who logged it and when.
 */
namespace GALBERIX.ISQM.Domain
{
    using System;
    using System.ComponentModel.DataAnnotations;

    public class ChangeLog
    {
        [Required]
        public Guid Id { get; set; }

        [Required]
        public Guid EntityKey { get; set; }

        [Required]
        public string CurrentValue { get; set; }

        [Required]
        public string ChangeType { get; set; }

        [Required]
        public string EntityType { get; set; }

        [Required]
        public string PreviousValue { get; set; }

        [Required]
        public string LoggedBy { get; set; }

        /// <summary>
        /// These two are nullable yet marked Required, so validation rejects null for them.
        /// </summary>
        [Required]
        public Guid? LoggedById { get; set; }

        [Required]
        public DateTime? LoggedDate { get; set; }
    }
}

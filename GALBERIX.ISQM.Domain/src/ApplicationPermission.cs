/*
 * Holds one user's application role, email and display name with an optional last login date, plus
 * audit fields inherited from BaseMetadata.
 */
namespace GALBERIX.ISQM.Domain
{
    using System;
    using System.ComponentModel.DataAnnotations;

    public class ApplicationPermission : BaseMetadata
    {
        [Required]
        public Guid ID { get; set; }

        [Required]
        public Guid UserId { get; set; }

        [Required]
        public Roles Role { get; set; }

        [Required]
        public string Email { get; set; }

        [Required]
        public string DisplayName { get; set; }

        public DateTime? LastLoginDate { get; set; }

        /// <summary>
        /// Compares calendar dates only, using local DateTime.Now, so a login yesterday at 23:59
        /// gives 1 today; with no recorded login the result is -1.
        /// </summary>
        public int DaysSinceLastLogin => this.LastLoginDate.HasValue ? (DateTime.Now.Date - this.LastLoginDate.Value.Date).Days : -1;
    }
}

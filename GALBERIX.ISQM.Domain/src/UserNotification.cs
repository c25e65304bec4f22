/*
 * Links a notification to one user, with the user's name and email and flags for dismissed and
 * email sent.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace GALBERIX.ISQM.Domain
{
    public class UserNotification
    {
        [Required]
        public Guid NotificationID { get; set; }

        [Required]
        public Guid UserID { get; set; }

        /// <summary>
        /// Both flags default to false.
        /// </summary>
        public bool IsDismissed { get; set; }

        [Required]
        public string DisplayName { get; set; }

        public bool EmailSent { get; set; }

        [Required]
        public string Email { get; set; }
    }
}

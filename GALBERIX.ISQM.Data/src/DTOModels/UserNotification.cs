/*
 * Ties one notification to one user, storing their display name and email, and tracking whether it
 * was dismissed and whether an email was sent.
 */
using System;

#nullable disable

namespace GALBERIX.ISQM.Data.DTOModels
{
    public partial class UserNotification
    {
        public Guid NotificationId { get; set; }
        public Guid UserId { get; set; }
        public string DisplayName { get; set; }
        public string Email { get; set; }
        public bool IsDismissed { get; set; }
        public bool EmailSent { get; set; }

        public virtual Notification Notification { get; set; }
    }
}

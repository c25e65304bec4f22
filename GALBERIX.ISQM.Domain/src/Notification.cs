/*
 * Holds one notification: optional target user and item, a name, content, hyperlink, type and
 * trigger condition, a read flag, a start date and a list of per-user notification records.
 */
namespace GALBERIX.ISQM.Domain
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;

    /// <summary>
    /// Notification for a user
    /// </summary>
    public class Notification : BaseMetadata
    {
        [Required]
        public Guid ID { get; set; }

        /// <summary>
        /// Both ids are nullable, so a notification may name no single user or item.
        /// </summary>
        public Guid? UserID { get; set; }

        public Guid? ItemID { get; set; }

        [Required]
        public string Name { get; set; }

        public string Content { get; set; }

        public string Hyperlink { get; set; }

        public NotificationTypeEnum NotificationType { get; set; }

        public NotificationTriggerConditionEnum NotificationTriggerCondition { get; set; }

        [Required]
        public bool HasBeenRead { get; set; }

        public DateTime StartDate { get; set; }

        /// <summary>
        /// A List rather than IEnumerable, so callers can add to it in place; it may also be null.
        /// </summary>
        public List<UserNotification> UserNotifications { get; set; }
    }
}

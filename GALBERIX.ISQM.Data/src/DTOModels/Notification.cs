/*
 * Describes a notification with a name, content, an optional hyperlink and an optional related
 * item id, and with nullable int codes for its type and trigger condition. Per-user rows sit in
 * UserNotifications, which starts empty so recipients can be added directly.
 */
using System;
using System.Collections.Generic;

#nullable disable

namespace GALBERIX.ISQM.Data.DTOModels
{
    public class Notification
    {
        public Notification()
        {
            UserNotifications = new HashSet<UserNotification>();
        }

        public Guid Id { get; set; }
        public Guid? ItemId { get; set; }
        public string Name { get; set; }
        public string Content { get; set; }
        public string Hyperlink { get; set; }
        public int? NotificationType { get; set; }
        public int? TriggerCondition { get; set; }
        public Guid? CreatedById { get; set; }
        public DateTime? CreatedDate { get; set; }
        public Guid? LastModifiedById { get; set; }
        public DateTime? LastModifiedDate { get; set; }

        public virtual ICollection<UserNotification> UserNotifications { get; set; }
    }
}

/*
 * Input for a notification aimed at one user, a list of users or an item, with name, content, an
 * optional link, a type and a trigger.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace GALBERIX.ISQM.Domain.Create
{
    public class NewNotification
    {
        /// <summary>
        /// UserID, UserIDs and ItemID are all optional, and no validation here requires any of
        /// them.
        /// </summary>
        public Guid? UserID { get; set; }
        public IEnumerable<Guid> UserIDs { get; set; }
        public Guid? ItemID { get; set; }

        [Required]
        public string Name { get; set; }

        [Required]
        public string Content { get; set; }

        public string Hyperlink { get; set; }

        [Required]
        public NotificationTypeEnum NotificationType { get; set; }

        [Required]
        public NotificationTriggerConditionEnum NotificationTriggerCondition { get; set; }
    }
}

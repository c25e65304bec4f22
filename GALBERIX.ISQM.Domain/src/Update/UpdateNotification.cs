/*
 * Update payload for a notification: a name, content, an optional hyperlink, a type and a trigger
 * condition, optionally tied to an item.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace GALBERIX.ISQM.Domain.Update
{
    public class UpdateNotification : BaseMetadata
    {
        [Required]
        public Guid ID { get; set; }

        /// <summary>
        /// A single UserID and a UserIDs list both exist, and neither is required, so a
        /// notification can carry either, both or neither.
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

/*
 * Request holding a user ID, a NotificationGetBy value and a NotificationTypeEnum for fetching
 * that user's notifications.
 */
using System;

namespace GALBERIX.ISQM.Domain.Request
{
    public class GetAllNotifications
    {
        public Guid UserID { get; set; }

        public NotificationGetBy GetBy { get; set; }

        public NotificationTypeEnum Type { get; set; }
    }
}

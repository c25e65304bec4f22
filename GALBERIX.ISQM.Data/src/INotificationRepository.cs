/*
 * Declares creating notifications, generally or for one or more users, marking them read, marking
 * emails sent, deleting, reading and updating them.
 */
using GALBERIX.ISQM.Domain;
using GALBERIX.ISQM.Domain.Create;
using GALBERIX.ISQM.Domain.Request;
using GALBERIX.ISQM.Domain.Update;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GALBERIX.ISQM.Data
{
    public interface INotificationRepository
    {
        /// <summary>
        /// item and unmodifiedItem are typed as object and default to null.
        /// </summary>
        Task<Notification> CreateNotification(NewNotification newNotification, object item = null, object unmodifiedItem = null);
        Task<Notification> CreateUserNotification(Guid userID, object item, NotificationTypeEnum type, NotificationTriggerConditionEnum notificationTrigger, object unmodifiedItem = null);
        /// <summary>
        /// Same as the single-user overload but takes a sequence of user ids and still returns one
        /// Notification.
        /// </summary>
        Task<Notification> CreateUserNotification(IEnumerable<Guid> userIDs, object item, NotificationTypeEnum type, NotificationTriggerConditionEnum notificationTrigger, object unmodifiedItem = null);
        Task ReadNotification(Guid id, Guid userId);
        Task ReadAllNotifications(Guid userId);
        Task MarkEmailsSent();

        Task DeleteNotification(Guid id);
        /// <summary>
        /// Takes an age in days instead of an id.
        /// </summary>
        Task DeleteNotifications(int olderThanDays);

        Task<Notification> GetNotification(Guid id);
        Task<IEnumerable<Notification>> GetAllNotifications(GetAllNotifications request);

        Task UpdateNotification(UpdateNotification updateNotification);

        /// <summary>
        /// Returns a List, unlike most reads here, which return IEnumerable.
        /// </summary>
        Task<List<Notification>> GetUnsentEmailNotifications();
    }
}

/*
 * Defines user notifications: create one with an optional related item and hyperlink, mark one or
 * all as read for a user, delete by ID or by age in days, read, list, update, and email users
 * their notifications.
 */
using GALBERIX.ISQM.Domain;
using GALBERIX.ISQM.Domain.Create;
using GALBERIX.ISQM.Domain.Request;
using GALBERIX.ISQM.Domain.Update;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GALBERIX.ISQM.Logic
{
    /// <summary>
    /// Interface for Notification Service
    /// </summary>
    public interface INotificationService
    {
        Task<Notification> CreateNotification(NewNotification newNotification, object item = null, string hyperlink = null);
        Task ReadNotification(Guid id, Guid userId);
        Task ReadAllNotifications(Guid userId);
        Task DeleteNotification(Guid id);
        Task DeleteNotifications(int olderThanDays);
        Task<Notification> GetNotification(Guid id);
        Task<IEnumerable<Notification>> GetAllNotifications(GetAllNotifications request);
        Task UpdateNotification(UpdateNotification updateNotification);
        Task SendUserNotificationsEmail();
    }
}

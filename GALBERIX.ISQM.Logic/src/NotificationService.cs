/*
 * Passes notification requests to the notification repository and adds two small rules. An
 * optional hyperlink argument replaces the one on a new notification, and the email step runs only
 * when unsent notifications exist. The other methods each await a single repository call with the
 * same arguments and return its result.
 */
using GALBERIX.ISQM.Core.Extensions;
using GALBERIX.ISQM.Data;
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
    /// Service class for in-app notifications and their daily email (Hangfire jobs in Startup)
    /// </summary>
    public class NotificationService : INotificationService
    {
        private readonly INotificationRepository _repository;
        private readonly IEmailService _emailService;

        public NotificationService(INotificationRepository repository, IEmailService emailService)
        {
            _repository = repository;
            _emailService = emailService;
        }

        public async Task<Notification> CreateNotification(NewNotification newNotification, object item = null, string hyperlink = null)
        {
            // When the IsNullOrWhiteSpace check rejects the argument, the Hyperlink already on
            // newNotification is kept. Otherwise the caller's request object is changed in place.
            if (!hyperlink.IsNullOrWhiteSpace())
                newNotification.Hyperlink = hyperlink;

            // item is passed on unchanged, so how it is attached is decided by the repository.
            return await _repository.CreateNotification(newNotification, item);
        }

        public async Task ReadNotification(Guid id, Guid userId)
        {
            await _repository.ReadNotification(id, userId);
        }

        public async Task ReadAllNotifications(Guid userId)
        {
            await _repository.ReadAllNotifications(userId);
        }

        public async Task DeleteNotification(Guid id)
        {
            await _repository.DeleteNotification(id);
        }

        /// <summary>
        /// Purges the notifications created more than olderThanDays days ago
        /// </summary>
        public async Task DeleteNotifications(int olderThanDays)
        {
            await _repository.DeleteNotifications(olderThanDays);
        }

        public async Task<Notification> GetNotification(Guid id)
        {
            return await _repository.GetNotification(id);
        }

        public async Task<IEnumerable<Notification>> GetAllNotifications(GetAllNotifications request)
        {
            return await _repository.GetAllNotifications(request);
        }

        public async Task UpdateNotification(UpdateNotification updateNotification)
        {
            await _repository.UpdateNotification(updateNotification);
        }

        /// <summary>
        /// Emails the unsent user notifications, one mail per user; EmailService marks them sent
        /// </summary>
        public async Task SendUserNotificationsEmail()
        {
            // The list is read fresh on every run of this method.
            List<Notification> unsentNotifications = await _repository.GetUnsentEmailNotifications();

            // With an empty list the email service is not called, so no empty mail goes out.
            if (unsentNotifications.Count > 0)
                await _emailService.SendNotificationsEmail(unsentNotifications);
        }
    }
}

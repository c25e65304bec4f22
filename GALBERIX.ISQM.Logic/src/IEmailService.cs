/*
 * Declares one operation that sends email for a batch of user notifications.
 */
using GALBERIX.ISQM.Domain;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GALBERIX.ISQM.Logic
{
    public interface IEmailService
    {
        Task SendNotificationsEmail(IEnumerable<Notification> userEmailNotifications);
    }
}

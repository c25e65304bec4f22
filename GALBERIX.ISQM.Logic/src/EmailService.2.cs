/*
 * Sends one email over SMTP to the users named in a set of notifications. Server, port, timeout,
 * SSL flag and sender credentials are all read from configuration. Every recipient goes on the To
 * line of a single message, which is sent synchronously after the recipient loop.
 */
using GALBERIX.ISQM.Core.Extensions;
using GALBERIX.ISQM.Domain;
using GALBERIX.ISQM.Domain.Validations;
using Microsoft.Extensions.Configuration;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Mail;
using System.Threading.Tasks;

namespace GALBERIX.ISQM.Logic
{
    public class EmailService : IEmailService
    {
        private readonly IConfiguration _configuration;
        private readonly INotificationItemProvider _notificationItemProvider;

        public EmailService(IConfiguration configuration, INotificationItemProvider notificationItemProvider)
        {
            _configuration = configuration;
            _notificationItemProvider = notificationItemProvider;
        }

        public async Task SendNotificationsEmail(IEnumerable<Notification> userEmailNotifications)
        {
            var message = new MailMessage();
            foreach (var notification in userEmailNotifications)
            {
                var item = await _notificationItemProvider.GetFullNotificationItem(notification.NotificationItem);
                // Each notification adds its user's email to the To list of the one shared
                // message; with no notifications the message has no recipients and Send throws.
                message.To.Add(new MailAddress(notification.User.EmailAddress));
            }
            message.IsBodyHtml = true;
            message.Body = "HTML <strong><i>Email</i></strong> message";
            message.Subject = "<Subject>";
            message.From = new MailAddress(_configuration[ConfigConstants.EmailFromAddress]);

            // The host is the configured SMTP URL with its last character cut off, so an empty
            // value makes Substring throw. Port and timeout go through Convert.ToInt32, where a
            // missing value gives 0 and non-numeric text throws.
            var smtpclient = new SmtpClient(_configuration[ConfigConstants.SMTP_URL].Substring(0, _configuration[ConfigConstants.SMTP_URL].Length - 1), Convert.ToInt32(_configuration[ConfigConstants.SMTP_Port]));
            smtpclient.Timeout = Convert.ToInt32(_configuration[ConfigConstants.SMTP_Timeout]);

            smtpclient.UseDefaultCredentials = false;

            // The sender address doubles as the SMTP user name, paired with the configured
            // password.
            smtpclient.Credentials = new NetworkCredential(_configuration[ConfigConstants.EmailFromAddress], _configuration[ConfigConstants.EmailFromPassword]);

            smtpclient.EnableSsl = Convert.ToBoolean(_configuration[ConfigConstants.SMTP_SSL_Enabled]);

            smtpclient.Send(message);
        }
    }
}

/*
 * Builds one HTML digest email per user from a set of notifications and sends it using SMTP
 * settings read from configuration. SendNotificationsEmail first checks the settings with
 * HasSMTPConfiguration and returns quietly if any is missing. It then builds a single SmtpClient,
 * takes each distinct user, gathers every notification that lists that user, and formats them into
 * one body. Each finished message goes through SendEmail, which logs send failures to Trace
 * instead of throwing. Only after all sends does the repository mark the emails as sent.
 */
using AutoMapper;
using GALBERIX.ISQM.Core;
using GALBERIX.ISQM.Core.Exceptions;
using GALBERIX.ISQM.Core.Extensions;
using GALBERIX.ISQM.Data;
using GALBERIX.ISQM.Domain;
using GALBERIX.ISQM.Domain.Create;
using GALBERIX.ISQM.Domain.Update;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Net.Mail;
using System.Net;
using System.Text;
using System.Net.Mime;
using System.Diagnostics;

namespace GALBERIX.ISQM.Logic
{
    public class EmailService : IEmailService
    {
        private readonly IConfiguration _configuration;
        private IStringLocalizer<EmailService> _localizer;
        private readonly INotificationRepository _notificationRepository;
        /// <summary>
        /// Localizer key for the subject line, which is the same on every digest.
        /// </summary>
        private const string EMAIL_USER_DAILY_UPDATE_SUBJECT = "EMAIL_USER_DAILY_UPDATE_SUBJECT";

        public EmailService(IConfiguration configuration, IStringLocalizer<EmailService> localizer, INotificationRepository notificationRepository)
        {
            _configuration = configuration;
            _localizer = localizer;
            _notificationRepository = notificationRepository;
        }

        private static SmtpClient BuildSmtpClient(SMTPConfiguration smtpConfig)
        {
            // SSL is always on and delivery goes over the network. Port arrives as a configuration
            // string and is converted with the ToInt32 extension.
            SmtpClient smtp = new SmtpClient
            {
                Host = smtpConfig.Host,
                Credentials = new NetworkCredential(smtpConfig.UserName, smtpConfig.Password),
                Port = smtpConfig.Port.ToInt32(),
                DeliveryMethod = SmtpDeliveryMethod.Network,
                EnableSsl = true
            };

            return smtp;
        }

        private bool HasSMTPConfiguration(out SMTPConfiguration smtpConfig)
        {
            // Each key is read inside its own empty catch, so a failing lookup leaves that
            // property unset instead of aborting. The result is true only when
            // IsAnyPropertyNullOrWhitespace reports no missing value, so a single absent setting
            // disables sending.
            smtpConfig = new SMTPConfiguration();
            try { smtpConfig.Host = _configuration["Application:SMTP:Host"]; } catch { }
            try { smtpConfig.Port = _configuration["Application:SMTP:Port"]; } catch { }
            try { smtpConfig.UserName = _configuration["Application:SMTP:Username"]; } catch { }
            try { smtpConfig.Password = _configuration["Application:SMTP:Password"]; } catch { }
            try { smtpConfig.EmailSender = _configuration["Application:SMTP:FromAddress"]; } catch { }
            try { smtpConfig.EmailSenderName = _configuration["Application:SMTP:FromAddress"]; } catch { }

            return !smtpConfig.IsAnyPropertyNullOrWhitespace(null);
        }

        private void SendEmail(UserEmail email, SmtpClient client)
        {
            // The sender address carries no display name; only the recipient gets one. The body is
            // marked as HTML, and body, subject and headers all use UTF-8.
            MailAddress from = new MailAddress(email.Sender);
            MailAddress to = new MailAddress(email.Recipient, email.RecipientName);
            MailMessage msg = new MailMessage(from, to)
            {
                Body = email.Body,
                BodyEncoding = Encoding.UTF8,
                BodyTransferEncoding = TransferEncoding.QuotedPrintable,
                DeliveryNotificationOptions = DeliveryNotificationOptions.None,
                HeadersEncoding = Encoding.UTF8,
                IsBodyHtml = true,
                Priority = MailPriority.Normal,
                Sender = from,
                Subject = email.Subject,
                SubjectEncoding = Encoding.UTF8
            };

            // Send failures are written to Trace and swallowed, so one bad recipient does not stop
            // the remaining emails in the loop.
            try
            {
                client.Send(msg);
            }
            catch (Exception e)
            {
                Trace.WriteLine(e);
            }
        }

        public async Task SendNotificationsEmail(IEnumerable<Notification> userEmailNotifications)
        {
            // Without complete settings nothing is sent and MarkEmailsSent is skipped.
            if (!HasSMTPConfiguration(out SMTPConfiguration smtpConfig))
                return;

            var client = BuildSmtpClient(smtpConfig);
            // Flattens every notification's user entries and keeps the first entry per UserID, so
            // a user listed on three notifications gets one email. That first entry supplies the
            // address and display name.
            List<UserNotification> usersToEmail = userEmailNotifications.SelectMany(userEmailNotification => userEmailNotification.UserNotifications).DistinctBy(x => x.UserID).ToList();
            List<UserEmail> outgoingEmail = new List<UserEmail>();
            usersToEmail.ForEach(user =>
            {
                var userEmail = new UserEmail
                {
                    Subject = _localizer[EMAIL_USER_DAILY_UPDATE_SUBJECT],
                    SenderName = smtpConfig.EmailSenderName,
                    Sender = smtpConfig.EmailSender
                };

                string emailBodyContent = string.Empty;
                List<Notification> notificationsToUser = new List<Notification>();
                userEmailNotifications.ToList().ForEach(userEmailNotification =>
                {
                    // The double negation means "some user entry has this UserID": the
                    // notification joins this user's list as soon as one of its entries matches.
                    if (!userEmailNotification.UserNotifications.All(userNotification => !userNotification.UserID.Equals(user.UserID)))
                        notificationsToUser.Add(userEmailNotification);
                });

                // Sorting by name keeps notifications with the same name together under one
                // heading. For two notifications named A, the first adds "A<br> <br>". The second
                // finds that text already in the body and adds only its content and link.
                notificationsToUser.OrderBy(userEmailNotification => userEmailNotification.Name).ToList().ForEach(userEmailNotification =>
                 {
                     // Name, content and hyperlink are HTML-encoded before going into the markup,
                     // because the message is sent with IsBodyHtml set.
                     string encodedName = WebUtility.HtmlEncode(userEmailNotification.Name);
                     string encodedHyperlink = WebUtility.HtmlEncode(userEmailNotification.Hyperlink);
                     if (!emailBodyContent.Contains(encodedName + "<br> <br>"))
                         emailBodyContent += encodedName + "<br> <br>";
                     emailBodyContent += WebUtility.HtmlEncode(userEmailNotification.Content) + "<br>";
                     emailBodyContent += "<a href=\"" + encodedHyperlink + "\"> " + encodedHyperlink + "</a> <br> <br> <br>";
                 });

                userEmail.RecipientName = user.DisplayName.FormatUserDisplayNameToFirstNameLeads();
                userEmail.Recipient = user.Email;
                userEmail.Body = emailBodyContent;
                outgoingEmail.Add(userEmail);
            });
            // All bodies are built before any send, and every send shares the one client.
            outgoingEmail.ForEach(userEmail => SendEmail(userEmail, client));
            // This runs after every send attempt, failed ones included, because SendEmail does not
            // rethrow.
            await _notificationRepository.MarkEmailsSent();
        }
    }
}

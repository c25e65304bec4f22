/*
 * Mail server connection settings and sender identity, all held as strings.
 */
namespace GALBERIX.ISQM.Domain
{
    public class SMTPConfiguration
    {
        public string Host { get; set; }
        /// <summary>
        /// The port is kept as text, not as a number.
        /// </summary>
        public string Port { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string EmailSender { get; set; }
        public string EmailSenderName { get; set; }
    }
}

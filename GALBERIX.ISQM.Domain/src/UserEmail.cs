/*
 * One email message with subject, body, sender and recipient, each person with a name. Every field
 * is Required, so null, empty or whitespace text fails validation.
 */
using System.ComponentModel.DataAnnotations;

namespace GALBERIX.ISQM.Domain
{
    public class UserEmail
    {
        [Required]
        public string Subject { get; set; }
        [Required]
        public string Body { get; set; }
        [Required]
        public string Sender { get; set; }
        [Required]
        public string SenderName { get; set; }
        [Required]
        public string Recipient { get; set; }
        [Required]
        public string RecipientName { get; set; }
    }
}

/*
 * An email address with its display name and its role on a message: sender, To, Cc or Bcc.
 */
namespace PhishingReporter.Dto
{
    public enum RecipientType
    {
        From,
        To,
        Cc,
        Bcc
    }

    public class EmailRecipient
    {
        public string Name { get; set; }
        public string Email { get; set; }
        public RecipientType RecipientType { get; set; }
    }
}

/*
 * One header filter of an investigation: values for sender IP, subject, From, To, Cc, Bcc and
 * sender name.
 */
namespace PhishingReporter.Dto
{
    public class InvestigationHeaderDto
    {
        public string Ip { get; set; }
        public string Subject { get; set; }
        public string From { get; set; }
        public string To { get; set; }
        public string Cc { get; set; }
        public string Bcc { get; set; }
        public string SenderName { get; set; }
    }
}

/*
 * Pairs a reported email's file bytes with its notify request, which starts out non-null.
 */
namespace PhishingReporter.Services.Report.Dto
{
    public class BuildResult
    {
        public byte[] EmailFileAsByteArray { get; set; }

        public NotifyEmailRequest NotifyEmailRequest { get; set; } = new NotifyEmailRequest();
    }
}

/*
 * A delete request for one email of an investigation, plus the warning message text that goes with
 * it.
 */
namespace PhishingReporter.Dto
{
    public class DeleteAndNotifyActionDto
    {
        public string InvestigationId { get; set; }
        public string EmailId { get; set; }
        public bool IsPermanentDelete { get; set; }
        public string WarningMessage { get; set; }
    }
}

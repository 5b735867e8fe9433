/*
 * A request to delete one email of an investigation, optionally permanently.
 */
namespace PhishingReporter.Dto
{
    public class DeleteActionDto
    {
        public string InvestigationId { get; set; }
        public string EmailId { get; set; }
        public bool IsPermanentDelete { get; set; }
    }
}

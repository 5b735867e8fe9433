/*
 * A request that carries a warning message for one email of an investigation.
 */
namespace PhishingReporter.Dto
{
    public class WarningActionDto
    {
        public string InvestigationId { get; set; }
        public string EmailId { get; set; }
        public string WarningMessage { get; set; }
    }
}

/*
 * Body sent when finishing an investigation, carrying the investigation and scan type ids, user
 * email and analyzed mail count.
 */
using PhishingReporter.Http;

namespace PhishingReporter.Services.Investigation.Dto
{
    public class InvestigationFinishedRequest : BaseRequest
    {
        public string InvestigationId { get; set; }
        public string InvestigationScanTypeId { get; set; }
        public string Email { get; set; }
        public int AnalyzedMailCount { get; set; }
    }
}

/*
 * Progress body for an investigation scan, with the same four fields as
 * InvestigationFinishedRequest, including analyzed mail count.
 */
using PhishingReporter.Http;

namespace PhishingReporter.Services.Investigation.Dto
{
    public class InvestigationProgressRequest : BaseRequest
    {
        public string InvestigationId { get; set; }
        public string InvestigationScanTypeId { get; set; }
        public string Email { get; set; }
        public int AnalyzedMailCount { get; set; }
    }
}

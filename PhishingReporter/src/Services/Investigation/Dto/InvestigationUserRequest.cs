/*
 * Body that registers a user in an investigation with total and filtered mail counts; posted to
 * /investigations/{id}/user.
 */
using PhishingReporter.Http;

namespace PhishingReporter.Services.Investigation.Dto
{
    public class InvestigationUserRequest : BaseRequest
    {
        public string InvestigationId { get; set; }
        public string InvestigationScanTypeId { get; set; }
        public string Email { get; set; }
        public int TotalMailCount { get; set; }
        public int FilteredMailCount { get; set; }
    }
}

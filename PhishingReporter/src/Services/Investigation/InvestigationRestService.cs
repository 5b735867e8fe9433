/*
 * Wraps the investigation endpoints of the API, each built as
 * {ApiUrl}/investigations/{InvestigationId}/... from the request's own id, so every request must
 * carry that id; an id of 42 gives {ApiUrl}/investigations/42/user. User registration and results
 * use POST; progress and finish use PUT. FinishInvestigation and CreateInvestigationUser share the
 * /user path and differ only in HTTP method and body type.
 */
using PhishingReporter.Http;
using PhishingReporter.Services.Investigation.Dto;

namespace PhishingReporter.Services.Investigation
{
    public class InvestigationRestService
    {
        public InvestigationUserResponse CreateInvestigationUser(InvestigationUserRequest request)
        {
            return RestHttpClient.Create().Post<InvestigationUserResponse>(AppSettings.ApiUrl + "/investigations/" + request.InvestigationId + "/user", Options.GetHttpHeaders(), request);
        }

        public InvestigationResultResponse CreateInvestigationResult(InvestigationResultRequest request)
        {
            return RestHttpClient.Create().Post<InvestigationResultResponse>(AppSettings.ApiUrl + "/investigations/" + request.InvestigationId + "/result", Options.GetHttpHeaders(), request);
        }

        public InvestigationProgressResponse UpdateInvestigationProgress(InvestigationProgressRequest request)
        {
            return RestHttpClient.Create().Put<InvestigationProgressResponse>(AppSettings.ApiUrl + "/investigations/" + request.InvestigationId + "/progress", Options.GetHttpHeaders(), request);
        }

        public FinishInvestigationResponse FinishInvestigation(InvestigationFinishedRequest request)
        {
            return RestHttpClient.Create().Put<FinishInvestigationResponse>(AppSettings.ApiUrl + "/investigations/" + request.InvestigationId + "/user", Options.GetHttpHeaders(), request);
        }
    }
}

/*
 * Sends action status updates to the API with PUT, one method per action kind: warning, delete,
 * and delete-and-notify, each with its own path under {ApiUrl}/investigations. All three share the
 * request type, the option headers and the UpdateActionStatusResponse reply, so only the path
 * decides which action kind the server updates.
 */
using PhishingReporter.Http;
using PhishingReporter.Services.Investigation.Dto;

namespace PhishingReporter.Services.Investigation
{
    public class InvestigationActionRestService
    {
        public UpdateActionStatusResponse UpdateInvestigationWarningActionStatus(UpdateActionStatusServiceRequest request)
        {
            return RestHttpClient.Create().Put<UpdateActionStatusResponse>(AppSettings.ApiUrl + "/investigations/actions-warning", Options.GetHttpHeaders(), request);
        }

        public UpdateActionStatusResponse UpdateInvestigationDeleteActionStatus(UpdateActionStatusServiceRequest request)
        {
            return RestHttpClient.Create().Put<UpdateActionStatusResponse>(AppSettings.ApiUrl + "/investigations/actions-delete", Options.GetHttpHeaders(), request);
        }

        public UpdateActionStatusResponse UpdateInvestigationDeleteAndNotifyActionStatus(UpdateActionStatusServiceRequest request)
        {
            return RestHttpClient.Create().Put<UpdateActionStatusResponse>(AppSettings.ApiUrl + "/investigations/actions-delete-and-notify", Options.GetHttpHeaders(), request);
        }
    }
}

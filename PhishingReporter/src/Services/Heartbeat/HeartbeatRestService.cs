/*
 * Posts a heartbeat request to {ApiUrl}/heartbeat with the shared option headers and returns the
 * reply typed as HeartbeatResponse.
 */
using PhishingReporter.Http;
using PhishingReporter.Services.Heartbeat.Dto;

namespace PhishingReporter.Services.Heartbeat
{
    public class HeartbeatRestService
    {
        public HeartbeatResponse Create(HeartbeatRequest request)
        {
            return RestHttpClient.Create().Post<HeartbeatResponse>(AppSettings.ApiUrl + "/heartbeat", Options.GetHttpHeaders(), request);
        }
    }
}

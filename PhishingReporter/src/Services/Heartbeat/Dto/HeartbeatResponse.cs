/*
 * Heartbeat reply; the constructor creates an empty Data object, so Data is not null by default.
 */
using PhishingReporter.Http;

namespace PhishingReporter.Services.Heartbeat.Dto
{
    public class HeartbeatResponse : BaseResponse
    {
        public HeartbeatResponseData Data { get; set; }

        public HeartbeatResponse()
        {
            Data = new HeartbeatResponseData();
        }
    }
}

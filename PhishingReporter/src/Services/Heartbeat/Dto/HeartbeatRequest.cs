/*
 * Payload posted to the heartbeat endpoint, identifying the user's email, add-in build, host
 * machine, operating system and language, Outlook version and Windows account SID.
 */
using PhishingReporter.Http;

namespace PhishingReporter.Services.Heartbeat.Dto
{
    public class HeartbeatRequest : BaseRequest
    {
        public string Email { get; set; }
        public string AddInVersion { get; set; }
        public string AddInDevelopmentVersion { get; set; }
        public string HostName { get; set; }
        public string OsVersion { get; set; }
        public string OsLanguage { get; set; }
        public string OutlookVersion { get; set; }
        public string OsAccountSid { get; set; }
    }
}

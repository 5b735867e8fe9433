/*
 * Body for the action status endpoints: one user email and a list of per-mail status entries, each
 * naming its own investigation.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using PhishingReporter.Dto;
using PhishingReporter.Http;

namespace PhishingReporter.Services.Investigation.Dto
{
    public class UpdateActionStatusServiceRequest : BaseRequest
    {
        public string Email { get; set; }
        public List<UpdateActionStatus> Items { get; set; }
    }

    public class UpdateActionStatus
    {
        public string InvestigationId { get; set; }
        public string MailId { get; set; }
        /// <summary>
        /// Status is serialized as the enum member's name text instead of its number.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public ActionStatus Status { get; set; }
        public string ErrorMsg { get; set; }
        /// <summary>
        /// Left unset when the status entry has no new email id to report.
        /// </summary>
        public string NewEmailId { get; set; }
    }
}

/*
 * Work the server returns on a heartbeat: investigations plus delete, warning and
 * delete-and-notify action lists; none are initialized here, so each starts null.
 */
using System.Collections.Generic;
using PhishingReporter.Dto;

namespace PhishingReporter.Services.Heartbeat.Dto
{
    public class HeartbeatResponseData
    {
        public List<InvestigationDto> Investigations { get; set; }
        public List<DeleteActionDto> DeleteActions { get; set; }
        public List<WarningActionDto> WarningActions { get; set; }
        public List<DeleteAndNotifyActionDto> DeleteAndNotifyActions { get; set; }
    }
}

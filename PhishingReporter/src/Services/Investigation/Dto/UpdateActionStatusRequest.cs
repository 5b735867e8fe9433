/*
 * Groups delete and warning action lists under one investigation and user email; neither list is
 * initialized here, so both start as null.
 */
using System.Collections.Generic;
using PhishingReporter.Dto;
using PhishingReporter.Http;

namespace PhishingReporter.Services.Investigation.Dto
{
    public class UpdateActionStatusRequest : BaseRequest
    {
        public string InvestigationId { get; set; }
        public string Email { get; set; }
        public List<DeleteActionDto> DeleteActions { get; set; }
        public List<WarningActionDto> WarningActions { get; set; }
    }
}

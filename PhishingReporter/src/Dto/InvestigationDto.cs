/*
 * Holds one investigation with its kind, status, time window and filter lists. The three lists
 * start empty rather than null, so code can loop over them directly unless a caller assigns null.
 */
using System;
using System.Collections.Generic;

namespace PhishingReporter.Dto
{
    public enum InvestigationType
    {
        Manual,
        Auto
    }

    public enum InvestigationStatus
    {
        Active,
        Cancelled,
        Finished
    }

    /// <summary>
    /// An investigation listed by the heartbeat: its time window and its header, body and attachment filters.
    /// </summary>
    public class InvestigationDto
    {
        public string InvestigationId { get; set; }
        public string InvestigationScanTypeId { get; set; }
        public InvestigationType InvestigationType { get; set; }
        public InvestigationStatus Status { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public int? StartDateAddedHours { get; set; }
        public int? EndDateAddedHours { get; set; }
        public List<InvestigationHeaderDto> Headers { get; set; } = new List<InvestigationHeaderDto>();
        public List<InvestigationBodyDto> Bodies { get; set; } = new List<InvestigationBodyDto>();
        public List<InvestigationAttachmentDto> Attachments { get; set; } = new List<InvestigationAttachmentDto>();

        /// <summary>
        /// Only Active counts; Cancelled and Finished both give false.
        /// </summary>
        public bool IsInvestigationActive()
        {
            return Status == InvestigationStatus.Active;
        }
    }
}

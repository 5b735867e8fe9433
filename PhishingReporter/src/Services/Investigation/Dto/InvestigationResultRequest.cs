/*
 * Describes one mail reported for an investigation: its identifiers, folder name and type, sender
 * details, recipients, subject, attachment count and received time, plus its filter tags.
 * InvestigationRestService posts it to the investigation's result endpoint, taking the id in the
 * path from InvestigationId.
 */
using System;
using System.Collections.Generic;
using PhishingReporter.Dto;
using PhishingReporter.Http;

namespace PhishingReporter.Services.Investigation.Dto
{
    public class InvestigationResultRequest : BaseRequest
    {
        public string InvestigationId { get; set; }
        public string InvestigationScanTypeId { get; set; }
        public string Email { get; set; }
        public string MailId { get; set; }
        public string FolderName { get; set; }
        public FolderType FolderType { get; set; }
        public string SenderIp { get; set; }
        public string From { get; set; }
        public string SenderName { get; set; }
        public List<EmailRecipient> Recipients { get; set; }
        public string Subject { get; set; }
        public int AttachmentCount { get; set; }
        public DateTime ReceivedTime { get; set; }
        public List<InvestigationFilterTag> InvestigationFilterTagList { get; set; }

        /// <summary>
        /// Both lists start empty, so they are never null unless a caller replaces them.
        /// </summary>
        public InvestigationResultRequest()
        {
            Recipients = new List<EmailRecipient>();
            InvestigationFilterTagList = new List<InvestigationFilterTag>();
        }
    }
}

/*
 * Describes a reported mail sent to the server: its identifiers, folder name and type, sender,
 * recipients, subject, attachment count and received time, the add-in build, a simulation-mail
 * flag and the mail's header pairs.
 */
using System;
using System.Collections.Generic;
using PhishingReporter.Dto;
using PhishingReporter.Http;

namespace PhishingReporter.Services.Report.Dto
{
    public class NotifyEmailRequest : BaseRequest
    {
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
        public string AddInVersion { get; set; }
        public string AddInDevelopmentVersion { get; set; }
        public bool IsSendSimulationMails { get; set; }
        public List<KeyValuePair<string, string>> Headers { get; set; }

        /// <summary>
        /// Both lists start empty; Headers holds pairs rather than a dictionary, so one header name
        /// can appear several times, as repeated headers like Received do.
        /// </summary>
        public NotifyEmailRequest()
        {
            Recipients = new List<EmailRecipient>();
            Headers = new List<KeyValuePair<string, string>>();
        }
    }
}

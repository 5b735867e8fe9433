/*
 * Matches one Outlook mail against an investigation's header, body and attachment filters and
 * gathers the matched tags into a single MailSearchResult. Header filters run on the mail as
 * given. When body or attachment filters exist and Enterprise Vault is enabled and holds the mail,
 * a full copy is downloaded first and used for those searches. Its file path and mail item are
 * also returned in the result.
 */
using Microsoft.Office.Interop.Outlook;
using PhishingReporter.Dto;
using PhishingReporter.Modules.Search.Attachment;
using PhishingReporter.Modules.Search.Body;
using PhishingReporter.Modules.Search.Header;
using PhishingReporter.Services.EnterpriseVault;
using PhishingReporter.Services.Investigation.Models;
using System.Collections.Generic;
using MailItem = Microsoft.Office.Interop.Outlook.MailItem;

namespace PhishingReporter.Modules.Search
{
    public class SearchManager
    {
        private readonly AttachmentSearchProcessor _attachmentSearchProcessor;
        private readonly BodySearchProcessor _bodySearchProcessor;
        private readonly HeaderSearchProcessor _headerSearchProcessor;
        private readonly EnterpriseVaultService _enterpriseVaultService;

        public SearchManager()
        {
            _headerSearchProcessor = new HeaderSearchProcessor();
            _bodySearchProcessor = new BodySearchProcessor();
            _attachmentSearchProcessor = new AttachmentSearchProcessor();
            // Uses the default vault settings, and each SearchManager builds its own service and
            // processors.
            _enterpriseVaultService = new EnterpriseVaultService(EnterpriseVaultService.GetDefaultSettings());
        }

        /// <summary>
        /// Tags are appended in the order headers, bodies, attachments. All three filter lists must
        /// be non-null, since their Count is read directly.
        /// </summary>
        public MailSearchResult Search(MailItem mail, InvestigationDto filters)
        {
            var mailSearchResult = new MailSearchResult();
            mailSearchResult.InvestigationFilterTagList = new List<InvestigationFilterTag>();
            
            if (filters.Headers.Count > 0)
            {
                var headerMatches = _headerSearchProcessor.Search(mail, filters.Headers);
                mailSearchResult.InvestigationFilterTagList.AddRange(headerMatches);
            }

            // Downloading is skipped when only header filters exist, because the header search
            // reads the original mail.
            if (filters.Bodies.Count > 0 || filters.Attachments.Count > 0)
            {
                if (_enterpriseVaultService.IsEnterpriseVaultEnabled() && _enterpriseVaultService.IsMailStoredOnEnterpriseVault(mail))
                {
                    mailSearchResult.EnterpriseVaultMailMsgFilePath = _enterpriseVaultService.DownloadMailFromEnterpriseVault(mail);
                    mailSearchResult.EnterpriseVaultMailItem = _enterpriseVaultService.GetDownloadedMsgFileAsMailItem(mailSearchResult.EnterpriseVaultMailMsgFilePath);
                }
            }

            // Falls back to the original mail when no vault copy was loaded, for example when the
            // vault is disabled or does not hold this mail.
            var mailItemToUse = mailSearchResult.EnterpriseVaultMailItem != null ? mailSearchResult.EnterpriseVaultMailItem : mail;

            if (filters.Bodies.Count > 0)
            {
                var bodyMatches = _bodySearchProcessor.Search(mailItemToUse, filters.Bodies);
                mailSearchResult.InvestigationFilterTagList.AddRange(bodyMatches);
            }

            if (filters.Attachments.Count > 0)
            {
                var attachmentMatches = _attachmentSearchProcessor.Search(mailItemToUse, filters.Attachments);
                mailSearchResult.InvestigationFilterTagList.AddRange(attachmentMatches);
            }

            return mailSearchResult;
        }
    }
}

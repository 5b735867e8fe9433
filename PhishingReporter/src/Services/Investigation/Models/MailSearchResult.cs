using Microsoft.Office.Interop.Outlook;
using PhishingReporter.Dto;
using PhishingReporter.Helper;
using System.Collections.Generic;

namespace PhishingReporter.Services.Investigation.Models
{
    /// <summary>
    /// Match tags for one scanned message, plus any archive copy that was opened to read it.
    /// </summary>
    public class MailSearchResult
    {
        public List<InvestigationFilterTag> InvestigationFilterTagList { get; set; }

        /// <summary>
        /// Keeps the item opened from the downloaded archive file referenced while the message is
        /// being examined.
        /// </summary>
        public MailItem EnterpriseVaultMailItem { get; set; }// Enterprise Vault ortamlarında temp klasöründe indirilen .msg dosyasını açık halde tutmak için gerekli
        public string EnterpriseVaultMailMsgFilePath { get; set; }// Enterprise Vault ile ilgili geçici msg dosyası indirme 
    }
}

/*
 * Holds the archive base URL and local download folder that EnterpriseVaultService reads.
 */
namespace PhishingReporter.Services.EnterpriseVault.Models
{
    public class EnterpriseVaultSettings
    {
        public string EnterpriseVaultBaseUrl { get; set; }
        public string MailDownloadFolder { get; set; }
    }
}

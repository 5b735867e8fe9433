/*
 * Detects mail items that live in the Enterprise Vault archive, reads their archive and saveset
 * identifiers from named MAPI properties, and uses them either to download the archived message as
 * a .msg file over HTTP or to delete it through the Enterprise Vault content management COM API.
 * The constructor takes the settings (base URL and download folder), normally from
 * GetDefaultSettings, and the download path reads them. A typical flow is
 * IsMailStoredOnEnterpriseVault, then DownloadMailFromEnterpriseVault, then
 * GetDownloadedMsgFileAsMailItem on the returned path. Identifier lookups catch property errors,
 * log them at debug level and return null, and every caller treats a blank identifier as nothing
 * to do.
 */
using PhishingReporter.Extensions;
using PhishingReporter.Services.EnterpriseVault.Models;
using KVS.EnterpriseVault.Interop;
using Microsoft.Office.Interop.Outlook;
using MailItem = Microsoft.Office.Interop.Outlook.MailItem;
using System;
using System.IO;
using System.Net;
using PhishingReporter.Logging;
using Exception = System.Exception;

namespace PhishingReporter.Services.EnterpriseVault
{
    public class EnterpriseVaultService
    {
        /// <summary>
        /// Base URL used to build download links and folder that downloaded .msg files are written
        /// to; set once by the constructor and read on each download.
        /// </summary>
        EnterpriseVaultSettings _settings;

        public EnterpriseVaultService(EnterpriseVaultSettings settings)
        {
            _settings = settings;
        }

        /// <summary>
        /// Combines the normalized URL from GetEnterpriseVaultBaseUrl with a fixed
        /// PhishingReporter\EV subfolder of the temp path.
        /// </summary>
        public static EnterpriseVaultSettings GetDefaultSettings()
        {
            // Downloads go to a folder in the user's own temp folder, which other users cannot read.
            return new EnterpriseVaultSettings()
            {
                EnterpriseVaultBaseUrl = GetEnterpriseVaultBaseUrl(),
                MailDownloadFolder = Path.Combine(Path.GetTempPath(), "PhishingReporter", "EV")
            };
        }

        public static string GetEnterpriseVaultBaseUrl()
        {
            // Removes all trailing slashes so the download path, which starts with its own slash,
            // can be appended directly; for example "host//" becomes "host".
            var enterpriseVaultBaseUrl = AppSettings.EnterpriseVaultUrl.TrimEnd('/');

            if (!enterpriseVaultBaseUrl.ToLowerEng().StartsWith("http"))
            {
                enterpriseVaultBaseUrl = "https://" + enterpriseVaultBaseUrl;
            }

            return enterpriseVaultBaseUrl;
        }

        /// <summary>
        /// Check whether mail download folder exits and create one if not.
        /// </summary>
        public void EnsureMailDownloadFolderExists()
        {
            // Runs before every download; CreateDirectory also creates any missing parent folders,
            // such as the PhishingReporter level under temp.
            if (!Directory.Exists(_settings.MailDownloadFolder))
            {
                Directory.CreateDirectory(_settings.MailDownloadFolder);
            }
        }

        /// <summary>
        /// This method checks whether Enterprise Vault URL is set or not
        /// </summary>
        /// <returns></returns>
        public bool IsEnterpriseVaultEnabled()
        {
            // Reads AppSettings directly rather than _settings, so the answer follows the
            // configured value even if the service was built with other settings.
            return !AppSettings.EnterpriseVaultUrl.IsNullOrWhitespace();
        }

        /// <summary>
        /// Mail Item'ın Enterprise Vault'ta olup olmadığını kontrol eden metot.
        /// </summary>
        /// <param name="mailItem"></param>
        /// <returns></returns>
        public bool IsMailStoredOnEnterpriseVault(MailItem mailItem)
        {
            // Reads the message class; an archived message's class carries the archive marker.
            var messageClass = mailItem.PropertyAccessor.GetProperty("http://schemas.microsoft.com/mapi/proptag/0x001A001E");
            // Case-sensitive substring test on the message class, so any class containing
            // "EnterpriseVault" counts as archived; unlike the identifier lookups, a failing
            // GetProperty here is not caught and reaches the caller.
            if (messageClass.ToString().Contains("EnterpriseVault")) return true;
            else return false;
        }

        /// <summary>
        /// Saveset id bilgisini alan metot.
        /// </summary>
        /// <param name="mailItem"></param>
        /// <returns></returns>
        public string GetSaveSetIdFromMail(MailItem mailItem)
        {
            string saveSetId = null;
            // The fallback property is read only when the first lookup throws; a first property
            // that exists but is empty is returned as is, with no fallback.
            try
            {
                // Exchange 2016 ve daha yüksek versiyonlardan alınan saveset id bilgisi
                saveSetId = mailItem.PropertyAccessor.GetProperty("http://schemas.microsoft.com/mapi/string/{D0F41A15-9E91-D111-84E6-0000F877D428}/Saveset ID/0x0000001F");
            }
            catch
            {
                try
                {
                    // Exchange 2013 te Archive Transaction ID olarak tekrar kontrol et
                    saveSetId = mailItem.PropertyAccessor.GetProperty("http://schemas.microsoft.com/mapi/string/{D0F41A15-9E91-D111-84E6-0000F877D428}/Archive Transaction ID/0x0000001F");
                }
                catch (Exception ex)
                {
                    // Both lookups failed, so the error is logged and null is returned.
                    Logger.LogDebug("GetSaveSetIdFromMail : " + ex.ToString());
                }
            }

            return saveSetId;
        }

        /// <summary>
        /// Vault id bilgisini alan metot
        /// </summary>
        /// <param name="mailItem"></param>
        /// <returns></returns>
        public string GetVaultIdFromMail(MailItem mailItem)
        {
            string vaultId = null;
            try
            {
                // When this property cannot be read, null is returned, which the download and
                // delete methods treat as nothing to do.
                vaultId = mailItem.PropertyAccessor.GetProperty("http://schemas.microsoft.com/mapi/string/{D0F41A15-9E91-D111-84E6-0000F877D428}/Archive ID/0x0000001F");
            }
            catch (Exception ex)
            {
                Logger.LogDebug("GetVaultIdFromMail : " + ex.ToString());
            }

            return vaultId;
        }

        /// <summary>
        /// Enterprise Vault içerisindeki .msg dosyasını uygulamanın kendi ortamına indiren metot
        /// </summary>
        /// <param name="mailItem"></param>
        /// <returns></returns>
        public string DownloadMailFromEnterpriseVault(MailItem mailItem)
        {
            // The archive check comes first so ordinary mailbox items return null without
            // identifier lookups or network traffic.
            if (!IsMailStoredOnEnterpriseVault(mailItem))
            {
                return null;
            }

            var vaultId = GetVaultIdFromMail(mailItem);
            var saveSetId = GetSaveSetIdFromMail(mailItem);

            // Both identifiers are needed to address the archived item; if either is blank, no
            // folder or file is touched and null is returned.
            if (vaultId.IsNullOrWhitespace() || saveSetId.IsNullOrWhitespace())
            {
                return null;
            }

            EnsureMailDownloadFolderExists();
            // A new GUID per call gives each download its own name, such as analysis_<guid>.msg,
            // so downloading the same message twice does not overwrite the first file.
            var mailFileName = "analysis_" + Guid.NewGuid() + ".msg";
            var filePath = Path.Combine(_settings.MailDownloadFolder, mailFileName);
            var url = _settings.EnterpriseVaultBaseUrl + "/EnterpriseVault/download.asp?VaultID=" + vaultId + "&SavesetID=" + saveSetId;

            using (WebClient webClient = new WebClient())
            {
                // The request carries the logged-on Windows user's credentials and goes through
                // the default proxy settings.
                webClient.UseDefaultCredentials = true;
                webClient.Proxy = WebProxy.GetDefaultProxy();
                // Download errors surface as exceptions to the caller; the path is returned only
                // after DownloadFile has completed.
                webClient.DownloadFile(url, filePath);
            }
            return filePath;
        }

        /// <summary>
        /// İndirilen .msg dosyasını, Outlook .msg formatında mail olarak açan metot.
        /// </summary>
        /// <param name="msgFilePath"></param>
        /// <returns></returns>
        public MailItem GetDownloadedMsgFileAsMailItem(string msgFilePath)
        {
            // Stays null, with an info log, when the path is blank or the file is missing;
            // otherwise Outlook opens the file as a new item.
            MailItem downloadedMsgMailItem = null;

            if (msgFilePath.IsNullOrWhitespace())
            {
                Logging.Logger.LogInfo("GetDownloadedMailAsMailItem : msgFilePath is null or whitespace");
            }
            else if (!File.Exists(msgFilePath))
            {
                Logging.Logger.LogInfo("GetDownloadedMailAsMailItem : " + msgFilePath + " does not exist");
            }
            else
            {
                // The cast expects the file to hold a mail message; any other item type makes the
                // cast throw.
                downloadedMsgMailItem = (MailItem)AddinModule.CurrentInstance.OutlookApp.CreateItemFromTemplate(msgFilePath, Type.Missing);
            }

            return downloadedMsgMailItem;
        }

        /// <summary>
        /// Enterprise Vault'a şablonlanan maili bulup kalıcı olarak silen metot
        /// </summary>
        /// <param name="mailItem"></param>
        public void HardDeleteEnterpriseVaultMail(MailItem mailItem)
        {
            // Identifiers start empty so the error log shows how far the method got: empty values
            // mean it failed before or during the lookups.
            string vaultId = string.Empty;
            string saveSetId = string.Empty;
            try
            {
                // Creates the content management COM object from its class ID; on a machine
                // without that component the creation fails and the catch below logs it.
                Type cmType = Type.GetTypeFromCLSID(new Guid("E4BE20A4-9EF1-4B05-9117-AF43EAB4B295"));
                ContentManagementAPI cmAPI = (ContentManagementAPI)Activator.CreateInstance(cmType);

                IItem item = cmAPI.Item;

                vaultId = GetVaultIdFromMail(mailItem);
                saveSetId = GetSaveSetIdFromMail(mailItem); 

                // Unlike the download, no message class check is made here; the identifier lookups
                // alone decide whether anything is deleted, and a blank one returns without a log
                // entry.
                if (vaultId.IsNullOrWhitespace() || saveSetId.IsNullOrWhitespace())
                {
                    return;
                }

                item.ArchiveId = vaultId;
                item.Id = saveSetId;
                // The item is addressed by archive ID plus saveset ID; the deletion level set
                // before Delete is what makes this a hard delete, the only difference from
                // SoftDeleteEnterpriseVaultMail.
                item.DeletionLevel = EV_API_DELETION_LEVEL.DELETION_LEVEL_HARD_DELETE;
                item.Delete();
            }
            catch (Exception ex)
            {
                // All failures are logged and swallowed, so callers cannot tell from the method
                // whether the item was removed.
                Logging.Logger.LogError("Mail hard deletion error, vaultId : " + vaultId + ", saveSetId : " + saveSetId, ex);
            }
        }
        
        /// <summary>
        /// Enterprise Vault'taki maili bulup geri alınabilir şekilde silen metot
        /// </summary>
        /// <param name="mailItem"></param>
        public void SoftDeleteEnterpriseVaultMail(MailItem mailItem)
        {
            string vaultId = string.Empty;
            string saveSetId = string.Empty;
            try
            {
                Type cmType = Type.GetTypeFromCLSID(new Guid("E4BE20A4-9EF1-4B05-9117-AF43EAB4B295"));
                ContentManagementAPI cmAPI = (ContentManagementAPI)Activator.CreateInstance(cmType);

                IItem item = cmAPI.Item;

                vaultId = GetVaultIdFromMail(mailItem);
                saveSetId = GetSaveSetIdFromMail(mailItem);

                if (vaultId.IsNullOrWhitespace() || saveSetId.IsNullOrWhitespace())
                {
                    return;
                }

                item.ArchiveId = vaultId;
                item.Id = saveSetId;
                // Soft deletion level; apart from this the steps match
                // HardDeleteEnterpriseVaultMail, including the blank identifier early return.
                item.DeletionLevel = EV_API_DELETION_LEVEL.DELETION_LEVEL_SOFT_DELETE;
                item.Delete();
            }
            catch (Exception ex)
            {
                // Logged and not rethrown, as in the hard delete.
                Logging.Logger.LogError("Mail soft deletion error, vaultId : " + vaultId + ", saveSetId : " + saveSetId, ex);
            }
        }
    }
}

/*
 * Collects what the report service needs about one Outlook mail: its headers, the owning mailbox
 * address, folder, sender, recipients and a saved .msg copy as bytes. Build first copies every
 * header value into the request; when simulation handling is on and the simulation header is
 * present, it returns early. Otherwise it resolves the folder and mailbox owner and checks whether
 * the mail is stored in Enterprise Vault, in which case it downloads the mail and saves that copy
 * instead. GetEmailAddress, EMailOwner and GetOutlookRootUser form a fallback chain: folder root
 * name, then a matching account address, then the current user.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Office.Interop.Outlook;
using PhishingReporter.Dto;
using PhishingReporter.Extensions;
using PhishingReporter.Helper;
using PhishingReporter.Logging;
using PhishingReporter.Services.EnterpriseVault;
using PhishingReporter.Services.Report.Dto;

namespace PhishingReporter.Modules.EmailNotifier
{
    public class EmailBuilder
    {
        /// <summary>
        /// Built with the service's default settings; Build uses it to detect, download and open
        /// vault-stored mails.
        /// </summary>
        private readonly EnterpriseVaultService _enterpriseVaultService;

        public EmailBuilder()
        {
            _enterpriseVaultService = new EnterpriseVaultService(EnterpriseVaultService.GetDefaultSettings());
        }

        public BuildResult Build(MailItem mail)
        {
            var folderName = "Others";
            var email = "";
            FolderType folderType = FolderType.Others;
            var explorer = AddinModule.CurrentInstance.OutlookApp.ActiveExplorer();
            var accounts = AddinModule.CurrentInstance.OutlookApp.Session?.Accounts;
            // Outlook account collections are 1-based, so the loop runs from 1 to Count; a null
            // collection makes the condition null and false, so the loop does not run. The first
            // account with a non-empty SMTP address wins, and this value is kept only if the try
            // block below throws before GetEmailAddress runs.
            for (int i = 1; i <= accounts?.Count; i++)
            {
                email = accounts[i].SmtpAddress;
                if (email != "" && email != null)
                {
                    break;
                }
            }

            var result = new BuildResult();
            var headers = mail.GetHeaderLookupList();
            // A header key may have several values, and each value becomes its own pair, so a mail
            // with two Received headers yields two entries with the same key.
            foreach (var header in headers)
            {
                foreach (var headerValue in headers[header.Key].ToArray())
                {
                    result.NotifyEmailRequest.Headers.Add(new KeyValuePair<string, string>(header.Key, headerValue));
                }
            }

            if (AppSettings.IsSendSimulationMails)
            {
                // A simulation mail is recognised by a non-empty X-Ixvevan-TID header. Its result
                // carries headers and fixed fields only, with no file bytes and no folder lookup.
                var x_Ixvevan_TID = result.NotifyEmailRequest.Headers.FirstOrDefault(kvp => kvp.Key == "X-Ixvevan-TID");
                if (x_Ixvevan_TID.Value != null && x_Ixvevan_TID.Value != "")
                {
                    result.NotifyEmailRequest.FolderType = FolderType.Inbox;
                    result.NotifyEmailRequest.AttachmentCount = 0;
                    result.NotifyEmailRequest.ReceivedTime = mail.ReceivedTime;
                    result.NotifyEmailRequest.IsSendSimulationMails = true;
                    return new BuildResult
                    {
                        NotifyEmailRequest = result.NotifyEmailRequest
                    };
                }
            }

            var isEnterpriseVaultMail = false;

            try
            {
                // This is the folder shown in the active explorer. If it is not a Folder,
                // folderName becomes empty, and folderType is Others unless the mail is in the
                // vault.
                var folder = explorer.CurrentFolder as Folder;
                folderName = folder != null ? folder.Name : string.Empty;

                // Vault storage is checked only when the vault is enabled, and it takes priority
                // over the folder's own type.
                isEnterpriseVaultMail = _enterpriseVaultService.IsEnterpriseVaultEnabled() && _enterpriseVaultService.IsMailStoredOnEnterpriseVault(mail);

                if (isEnterpriseVaultMail)
                {
                    folderType = FolderType.Stored;
                }
                else
                {
                    folderType = folder != null ? folder.GetFolderType() : FolderType.Others;
                }

                // Replaces the address found by the account loop; a null folder makes it an empty
                // string.
                email = GetEmailAddress(folder);
            }
            catch (System.Exception e)
            {
                // A failure here is only logged, and the request goes on with whatever folderName,
                // folderType and email had been set by then.
                Logger.LogDebug("EmailBuilder-Build : " + e.ToString());
            }

            result.NotifyEmailRequest.Email = email;
            // A mail without an EntryID gets a random GUID, so the request still carries an id.
            result.NotifyEmailRequest.MailId = mail.EntryID == null ? Guid.NewGuid().ToString() : mail.EntryID;
            result.NotifyEmailRequest.FolderName = folderName;
            result.NotifyEmailRequest.FolderType = folderType;
            result.NotifyEmailRequest.SenderIp = mail.GetSenderIp();
            result.NotifyEmailRequest.From = mail.GetFromAddress();
            result.NotifyEmailRequest.SenderName = mail.SenderName;
            result.NotifyEmailRequest.Subject = mail.Subject == null ? string.Empty : mail.Subject;
            result.NotifyEmailRequest.AttachmentCount = mail.Attachments.Count;
            result.NotifyEmailRequest.ReceivedTime = mail.ReceivedTime;
            result.NotifyEmailRequest.AddInVersion = AddInEnvironment.AddInVersion;
            result.NotifyEmailRequest.AddInDevelopmentVersion = AddInEnvironment.AddInDevelopmentVersion;
            result.NotifyEmailRequest.IsSendSimulationMails = false;
            var recipients = mail.GetRecipients(false).ToList();
            foreach (var item in recipients)
            {
                result.NotifyEmailRequest.Recipients.Add(item);
            }

            var fullPath = string.Empty;
            MailItem mailItem = null;

            // For a vault mail, the downloaded copy opened from fullPath is saved below, not the
            // local item.
            if (isEnterpriseVaultMail)
            {
                fullPath = _enterpriseVaultService.DownloadMailFromEnterpriseVault(mail);

                mailItem = _enterpriseVaultService.GetDownloadedMsgFileAsMailItem(fullPath);
            }
            else
            {
                mailItem = mail;
            }

            try
            {
                var localFolder = AppSettings.TempFilePath;

                // The random name keeps reports from overwriting each other's file; the content is
                // written in .msg format despite the .txt extension.
                var tempFileName = Guid.NewGuid() + ".txt";
                var localFullPath = Path.Combine(localFolder, tempFileName);
                mailItem.SaveAs(localFullPath,
                    OlSaveAsType.olMSG);

                // If saving or reading fails, the error is logged and the result is returned
                // without file bytes.
                result.EmailFileAsByteArray = File.ReadAllBytes(localFullPath);

                if (File.Exists(localFullPath))
                {
                    File.Delete(localFullPath);
                }
            }
            catch (System.Exception e)
            {
                Logger.LogError("Temp file save problem", e);
            }
            finally
            {
                // Removes the downloaded vault copy; for other mails fullPath is still the empty
                // string.
                FileHelper.DeleteFileIfExists(fullPath);
            }

            return result;
        }

        public string GetEmailAddress(Folder folder)
        {
            var email = "";
            var folderName = "";
            var folderRootName = "";
            if (folder != null)
            {
                folderName = folder.Name;
                // The first path segment is taken as the root name: a FullFolderPath of
                // \\Mailbox\Inbox is trimmed to Mailbox\Inbox and split, giving Mailbox.
                folderRootName = folder.FullFolderPath.TrimStart("\\".ToCharArray()).Split("\\".ToCharArray())[0];
                email = EMailOwner(folderRootName);
            }

            return email;
        }

        public string EMailOwner(string rootFolderName)
        {
            var eMailOwner = "";

            var accounts = AddinModule.CurrentInstance.OutlookApp.Session?.Accounts;
            var validEmailAddress = false;
            // The root folder name must equal an account's address exactly, including letter case;
            // without a match, the current user lookup decides.
            foreach (Account account in accounts)
            {
                if (rootFolderName == account.EmailAddress())
                {
                    eMailOwner = account.EmailAddress();
                    validEmailAddress = true;
                    break;
                }
            }

            if (!validEmailAddress)
            {
                eMailOwner = GetOutlookRootUser();
            }

            return eMailOwner;
        }

        public string GetOutlookRootUser()
        {
            var accounts = AddinModule.CurrentInstance.OutlookApp.Session?.Accounts;
            var rootUser = AddinModule.CurrentInstance.OutlookApp.Session.CurrentUser.Name;
            // Tries the current user's name, then the user's address, and finally the first
            // account's address, keeping the first value that passes IsValidEmail. With no
            // accounts, the address from the second step is returned even if it is not valid.
            if (!rootUser.IsValidEmail())
            {
                rootUser = AddinModule.CurrentInstance.OutlookApp.Session.CurrentUser.Address;
                if (!rootUser.IsValidEmail())
                {
                    foreach (Account account in accounts)
                    {
                        rootUser = account.EmailAddress();
                        break;
                    }
                }
            }

            return rootUser;
        }
    }
}

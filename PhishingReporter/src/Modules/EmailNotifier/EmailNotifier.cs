/*
 * Drives a single phishing report for one Outlook mail from start to finish. Process builds the
 * report with EmailBuilder and uploads it through Send. Depending on settings, it may then delete
 * the original mail and send an information mail to configured recipients, with the mail and its
 * headers attached. Simulation mails are still uploaded, but the user sees the simulation message
 * and no information mail is sent. Each path ends in a message box, and failures are caught,
 * logged and shown as the sending error instead of being thrown to the caller.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Office.Interop.Outlook;
using PhishingReporter.Extensions;
using PhishingReporter.Helper;
using PhishingReporter.Logging;
using PhishingReporter.Properties;
using PhishingReporter.Services.Report;
using PhishingReporter.Services.Report.Dto;
using PhishingReporter.Ui;

namespace PhishingReporter.Modules.EmailNotifier
{
    public class EmailNotifier
    {
        private readonly EmailBuilder _emailBuilder;
        /// <summary>
        /// The mail being reported: Build reads it, SendInformationMail attaches it, and
        /// DeleteEmail removes it.
        /// </summary>
        private readonly MailItem _mail;

        public EmailNotifier(MailItem mail)
        {
            _mail = mail;
            _emailBuilder = new EmailBuilder();
        }

        public void Process(bool isInspector)
        {
            try
            {
                var buildResult = _emailBuilder.Build(_mail);
                // With no request there is nothing to upload, so the user gets the format error
                // and Send is not called.
                if (buildResult.NotifyEmailRequest == null)
                {
                    MsgBox.ShowOk(AppSettings.EmailFormatErrorMessage);
                    return;
                }

                bool shouldSendInformationMail = true;
                // The header check runs only when simulation handling is on; otherwise
                // shouldSendInformationMail stays true even for simulation mails.
                if (AppSettings.IsSendSimulationMails)
                {
                    var isSimulationEmail = IsSimulationEmail(buildResult.NotifyEmailRequest);
                    Logger.LogDebug($"IsSimulationEmail : {isSimulationEmail} | AppSettings.IsSendSimulationMails : {AppSettings.IsSendSimulationMails}");

                    if (isSimulationEmail)
                    {
                        // An empty or whitespace setting falls back to the built-in text. The
                        // upload below still happens for simulation mails.
                        MsgBox.ShowOk(AppSettings.SimulationMailMessage.IsNullOrWhitespace() ? "It is a phishing simulation email. Thanks for reporting." : AppSettings.SimulationMailMessage);
                        shouldSendInformationMail = false;
                        Logger.LogDebug("Email Notification Process : Is Simulation Email : True");
                    }
                }

                Logger.LogDebug($"AppSettings.IsDeleteEmailBeforeAnalysis : {AppSettings.IsDeleteEmailBeforeAnalysis}");
                Logger.LogDebug($"AppSettings.IsDeleteEmailBeforeAnalysis : {AppSettings.IsDeleteWithoutConfirmation}");

                // In delete-first mode a successful send deletes the mail and returns, and a failed
                // send shows the error and returns. A "No" answer falls through to the plain send
                // below.
                if (AppSettings.IsDeleteEmailBeforeAnalysis)
                {
                    if (AppSettings.IsDeleteWithoutConfirmation)
                    {
                        // The upload comes first so the mail is deleted only after the service
                        // accepted the report; the information mail is sent before deletion
                        // because it attaches _mail.
                        var result = Send(buildResult);

                        if (result)
                        {
                            if (shouldSendInformationMail)
                            {
                                SendInformationMail(buildResult.NotifyEmailRequest);
                            }

                            DeleteEmail();

                            MsgBox.ShowOk(AppSettings.AnalysisThankYouMessage);
                            return;
                        }
                        else
                        {
                            MsgBox.ShowOk(AppSettings.EmailSendingErrorMessage);
                            return;
                        }
                    }
                    else
                    {
                        // Only a Yes answer leads to upload and deletion here; any other answer
                        // leaves this block.
                        var dialogResult = MsgBox.ShowYesNo(AppSettings.AnalysisEmailDeleteMessage);

                        if (dialogResult == System.Windows.MessageBoxResult.Yes)
                        {
                            var result = Send(buildResult);

                            if (result)
                            {
                                if (shouldSendInformationMail)
                                {
                                    SendInformationMail(buildResult.NotifyEmailRequest);
                                }

                                DeleteEmail();

                                MsgBox.ShowOk(AppSettings.AnalysisThankYouMessage);
                                return;
                            }
                            else
                            {
                                MsgBox.ShowOk(AppSettings.EmailSendingErrorMessage);
                                return;
                            }
                        }
                    }
                }

                // Reached when deletion is off or the user answered No.
                if (Send(buildResult))
                {
                    // The information mail is still subject to its own settings checks inside
                    // SendInformationMail.
                    if (shouldSendInformationMail)
                    {
                        SendInformationMail(buildResult.NotifyEmailRequest);
                    }

                    MsgBox.ShowOk(AppSettings.AnalysisThankYouMessage);
                    return;
                }

                // Reached when the upload returned false.
                MsgBox.ShowOk(AppSettings.EmailSendingErrorMessage);
            }
            catch (System.Exception e)
            {
                // Also covers a null response from Send and any exception from Build.
                Logger.LogError("Header parse or config reading problem", e);
                MsgBox.ShowOk(AppSettings.EmailSendingErrorMessage);
            }
        }

        private void DeleteEmail()
        {
            // A failed deletion is only logged, so Process still shows the thank-you message
            // afterwards.
            try
            {
                _mail.Delete();
            }
            catch (System.Exception e)
            {
                Logger.LogError("DeleteEmail error", e);
            }
        }

        private void SendInformationMail(NotifyEmailRequest email)
        {
            try
            {
                Logger.LogDebug($"AppSettings.IsSendInformationEmail : {AppSettings.IsSendInformationEmail}");

                // The checks that follow each end the method quietly with a debug log: the feature
                // switch, a missing reporter address, and missing or invalid To, Subject or
                // Content settings. Only To is checked with IsValidEmail; Cc and Bcc are used as
                // configured.
                if (!AppSettings.IsSendInformationEmail)
                {
                    Logger.LogDebug($"Exiting without sending information email because AppSettings.IsSendInformationEmail : {AppSettings.IsSendInformationEmail}");
                    return;
                }

                if (email == null || email.Email.IsNullOrWhitespace())
                {
                    Logger.LogDebug("Exiting without sending information email because email is null or empty. email.Email: " + email?.Email);
                    return;
                }

                Logger.LogDebug("Sending Information Email to TO & CC & BCC");
                Logger.LogDebug($"AppSettings.To : {AppSettings.To} | AppSettings.Subject : {AppSettings.Subject} | AppSettings.Content : {AppSettings.Content} | AppSettings.To.IsValidEmail() : {AppSettings.To.IsValidEmail()}");

                if (AppSettings.To.IsNullOrWhitespace() ||
                    AppSettings.Subject.IsNullOrWhitespace() ||
                    AppSettings.Content.IsNullOrWhitespace() ||
                    !AppSettings.To.IsValidEmail())
                {
                    Logger.LogDebug("Exiting without sending information email. TO or SUBJECT or MESSAGE BODY is empty, or email address is invalid");
                    return;
                }

                Logger.LogDebug("Retrieving sending account : " + email.Email);
                // With no matching account the mail is still sent, but SendUsingAccount is left
                // unset.
                var emailAccount = FindAccount(email.Email);
                if (emailAccount == null)
                {
                    Logger.LogDebug("Could not find account in Outlook : " + email.Email);
                }
                else
                {
                    Logger.LogDebug("Account found in Outlook : " + email.Email);
                }

                var mailToSend = (MailItem)AddinModule.CurrentInstance.OutlookApp.CreateItem(OlItemType.olMailItem);

                // The configured subject is a template whose {subject} placeholder, matched
                // ignoring case, becomes the reported mail's subject; for example, "Report:
                // {Subject}" with subject "Invoice" gives "Report: Invoice". Then / \ * ? " < > |
                // are replaced with spaces.
                var emailSubject = StringExtensions.Replace(AppSettings.Subject, "{subject}", email.Subject, StringComparison.InvariantCultureIgnoreCase);
                emailSubject = Regex.Replace(emailSubject, "[/\\\\*?\\\"<>|]", " ", RegexOptions.Multiline);
                if (emailAccount != null)
                {
                    Logger.LogInfo("Phishing reporter add-in reported  \"" + emailSubject + "\" email from \"" + email.Email + "\" email address");
                    mailToSend.SendUsingAccount = emailAccount;
                    Logger.LogDebug("Sending account set. Email : " + emailAccount.EmailAddress() + " | Display Name : " + emailAccount.DisplayName + " | Username : " + emailAccount.UserName);
                }

                mailToSend.Subject = emailSubject;

                mailToSend.Body = AppSettings.Content;
                mailToSend.To = AppSettings.To;
                mailToSend.CC = AppSettings.Cc;
                mailToSend.BCC = AppSettings.Bcc;

                Logger.LogDebug("Preparing Information Email. TO : " + AppSettings.To + " | CC : " + AppSettings.Cc + " | BCC : " + AppSettings.Bcc + " | Subject : " + mailToSend.Subject);

                var attachments = mailToSend.Attachments;

                // The attachment's display name uses the same character set plus the colon.
                var emailSubjectWithOutSpecialChars = Regex
                    .Replace(email.Subject, "[/\\\\:*?\\\"<>|]", " ", RegexOptions.Multiline);

                // All headers are joined into one line; for example, the pairs (From, a) and (To,
                // b) become "From : a, To : b".
                var headersString = string.Join(", ",
                    email.Headers.Select(item => item.Key + " : " + item.Value));

                var headersStream = new MemoryStream(Encoding.UTF8.GetBytes(headersString));
                // A fixed file name, so it is overwritten on each report; it is deleted after the
                // Send, or in the catch below when that fails.
                var headersFilePath = AppSettings.TempFilePath + "\\headers.txt";
                using (var fileStream = new FileStream(headersFilePath, FileMode.Create, FileAccess.Write))
                {
                    headersStream.WriteTo(fileStream);
                }

                // Passing the MailItem embeds the reported mail itself; the headers file is
                // attached by value at position 1.
                attachments.Add(_mail, Type.Missing, Type.Missing, emailSubjectWithOutSpecialChars);
                attachments.Add(headersFilePath, OlAttachmentType.olByValue, 1, "headers.txt");

                Logger.LogDebug($"Sending information email");
                mailToSend.Send();

                // Deleted only after Send returns; if any step throws, the catch below deletes it.
                File.Delete(headersFilePath);

                Logger.LogDebug($"Information email sent");
            }
            catch (System.Exception e)
            {
                Logger.LogDebug($"Error occured in information email sending process : {e}");
                FileHelper.DeleteFileIfExists(AppSettings.TempFilePath + "\\headers.txt");
                Logger.LogError("Phishing reporter add-in could not report \"" + email.Subject + "\" email from " + email.Email + ". This email account is not a valid sender account. Please check the setting in Outlook and make sure you have a valid sender account or contact your network administrator.", e);
                // Unlike the quiet early returns above, a failure after the checks is shown to the
                // user.
                MsgBox.ShowOk(AppSettings.EmailSendingErrorMessage);
            }
        }

        private Account FindAccount(string email)
        {
            // The first account whose EmailAddress() equals the given string exactly is returned.
            foreach (Account account in AddinModule.CurrentInstance.OutlookApp.Session?.Accounts)
            {
                Logger.LogDebug("Found account : " + account.EmailAddress());
                if (account.EmailAddress() == email)
                {
                    return account;
                }
            }

            return null;
        }

        /// <summary>
        /// A null response from the service throws here; Process catches it and shows the sending
        /// error.
        /// </summary>
        private static bool Send(BuildResult buildResult)
        {
            var eMailService = new ReportRestService();
            // For simulation mails, EmailBuilder's early return does not set the file bytes.
            var response = eMailService.Create(buildResult.NotifyEmailRequest, buildResult.EmailFileAsByteArray);
            return response.Status == Resources.SUCCESS;
        }

        private bool IsSimulationEmail(NotifyEmailRequest emailRequest)
        {
            var simulationEmail = false;
            if (emailRequest.Headers != null)
            {
                // The key must match exactly, including case, and the first such pair is used;
                // when it is absent, FirstOrDefault returns a default pair with a null Value,
                // which counts as not simulated.
                var x_Ixvevan_TID = emailRequest.Headers.FirstOrDefault(kvp => kvp.Key == "X-Ixvevan-TID");
                Logger.LogDebug("Simulation Header Value (X-Ixvevan-TID) : " + x_Ixvevan_TID.Value);
                if (!string.IsNullOrEmpty(x_Ixvevan_TID.Value))
                {
                    simulationEmail = true;
                }
            }

            return simulationEmail;
        }
    }
}

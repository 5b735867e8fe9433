/*
 * Builds a plain-text report that lists the Outlook accounts in the session and then, per account,
 * the folder tree of its delivery store with each folder's accessibility and sub-folder count.
 * GetOutlookFolderAccessReport frames the output with the shared header and footer and makes two
 * passes over the accounts. The first pass prints one ACCOUNT-i line each, and the second passes
 * each root folder to GetFolderInfo. GetFolderInfo recurses depth-first, writing one line per
 * folder into the same StringBuilder.
 */
using System.Linq;
using System.Text;
using PhishingReporter.Helper;
using PhishingReporter.Logging;
using PhishingReporter.Extensions;

namespace PhishingReporter.CrashButton
{
    public class OutlookAccountsAndFolderAccessReporter
    {
        private static string _reportName = "OUTLOOK ACCOUNTS AND FOLDER ACCESS";

        public static string GetOutlookFolderAccessReport(int reportNum = 0)
        {
            var sb = new StringBuilder();

            sb.Append(CrashButtonHelper.GetReportHeader(_reportName, reportNum));

            Microsoft.Office.Interop.Outlook.NameSpace outlookSession = AddinModule.CurrentInstance.OutlookApp.Session;
            // A null session or account list becomes a message line instead of an exception, so
            // the report still gets its header and footer.
            if (outlookSession == null)
            {
                sb.AppendLine("AddinModule.CurrentInstance.OutlookApp.Session is null");
            }
            else
            {
                Microsoft.Office.Interop.Outlook.Accounts sessionAccounts = outlookSession.Accounts;

                if (sessionAccounts == null)
                {
                    sb.AppendLine("AddinModule.CurrentInstance.OutlookApp.Session.Accounts is null");
                }
                else
                {
                    sb.AppendLine(CrashButtonHelper.LineSeperatorL);
                    sb.AppendLine(CrashButtonHelper.LineSeperatorS + " OUTLOOK ACCOUNT LIST " + CrashButtonHelper.LineSeperatorS);
                    sb.AppendLine(CrashButtonHelper.LineSeperatorL);

                    // 1-based COM indexing; the same i numbers an account in both passes, so
                    // ACCOUNT-2 in the list belongs to the second folder section.
                    for (int i = 1; i <= sessionAccounts.Count; i++)
                    {
                        Microsoft.Office.Interop.Outlook.Account account = sessionAccounts[i];
                        if (account != null)
                        {
                            sb.AppendLine($"ACCOUNT-{i} = {account.EmailAddress()}");
                        }
                    }

                    for (int i = 1; i <= sessionAccounts.Count; i++)
                    {
                        Microsoft.Office.Interop.Outlook.Account account = sessionAccounts[i];
                        if (account != null)
                        {
                            sb.AppendLine(CrashButtonHelper.LineSeperatorL);
                            sb.AppendLine(CrashButtonHelper.LineSeperatorS + " " + account.EmailAddress() + " FOLDER LIST " + CrashButtonHelper.LineSeperatorS);
                            sb.AppendLine(CrashButtonHelper.LineSeperatorL);

                            Microsoft.Office.Interop.Outlook.MAPIFolder deliveryFolder = account.DeliveryStore.GetRootFolder();

                            GetFolderInfo(sb, deliveryFolder);
                        }
                    }
                }
            }

            sb.Append(CrashButtonHelper.GetReportFooter(_reportName, reportNum));

            return sb.ToString();
        }

        private static void GetFolderInfo(StringBuilder sb, Microsoft.Office.Interop.Outlook.MAPIFolder folder)
        {
            // Name and accessibility start a line left open: an accessible folder ends it with its
            // sub-folder count, an inaccessible one with an empty AppendLine, e.g. "Inbox is
            // accessible = True sub-folder count : 3".
            sb.Append($"{folder.Name} is accessible = {folder.IsFolderAccessible()} ");

            // Subfolders of an inaccessible folder are never visited.
            if (!folder.IsFolderAccessible())
            {
                sb.AppendLine();
                return;
            }

            Microsoft.Office.Interop.Outlook.Folders subFolders = folder.Folders;

            sb.AppendLine($"sub-folder count : {folder.Folders.Count}");
            if (subFolders.Count > 0)
            {
                for (int i = 1; i <= subFolders.Count; i++)
                {
                    var subFolder = subFolders[i] as Microsoft.Office.Interop.Outlook.Folder;
                    GetFolderInfo(sb, subFolder);
                }
            }
        }
    }
}

/*
 * Builds a plain-text diagnostic report that counts, for each Outlook account, the mail items
 * received from one month ago to one day ahead whose subject contains the letter a in any case.
 * GetInvestigationReport frames the output with the shared header and footer. It walks the
 * session's accounts and passes each delivery-store root folder to ScanFolder. ScanFolder appends
 * a started line and a finished line with the match count for each folder, then recurses
 * depth-first into subfolders, all writing into one StringBuilder.
 */
using System;
using System.Linq;
using System.Text;
using PhishingReporter.Helper;
using PhishingReporter.Logging;
using PhishingReporter.Extensions;
using Microsoft.Office.Interop.Outlook;

namespace PhishingReporter.CrashButton
{
    public class InvestigationReporter
    {
        private static string _reportName = "INVESTIGATION TEST USING SUBJECT contains 'a' and LAST 1 MONTH";

        public static string GetInvestigationReport(int reportNum = 0)
        {
            var sb = new StringBuilder();

            sb.Append(CrashButtonHelper.GetReportHeader(_reportName, reportNum));

            Microsoft.Office.Interop.Outlook.NameSpace outlookSession = AddinModule.CurrentInstance.OutlookApp.Session;
            // A missing session or account list is written into the report as a text line instead
            // of throwing, so the header and footer are still appended.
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
                    // Outlook collections are 1-based, so the loop runs from 1 through Count
                    // inclusive; i also numbers the INVESTIGATION-i heading.
                    for (int i = 1; i <= sessionAccounts.Count; i++)
                    {
                        Microsoft.Office.Interop.Outlook.Account account = sessionAccounts[i];
                        if (account != null)
                        {
                            sb.AppendLine(CrashButtonHelper.LineSeperatorL);
                            sb.AppendLine(CrashButtonHelper.LineSeperatorS + $" INVESTIGATION-{i} on {account.EmailAddress()}  " + CrashButtonHelper.LineSeperatorS);
                            sb.AppendLine(CrashButtonHelper.LineSeperatorL);

                            Microsoft.Office.Interop.Outlook.MAPIFolder deliveryFolder = account.DeliveryStore.GetRootFolder();

                            ScanFolder(sb, deliveryFolder);
                        }
                    }
                }
            }

            sb.Append(CrashButtonHelper.GetReportFooter(_reportName, reportNum));

            return sb.ToString();
        }

        private static void ScanFolder(StringBuilder sb, Microsoft.Office.Interop.Outlook.MAPIFolder folder)
        {
            // An inaccessible folder is skipped along with all of its subfolders, because the
            // recursion below is never reached.
            if (!folder.IsFolderAccessible()) return;

            // Dates use the current culture's short date-time pattern; Restrict keeps only items
            // inside the window, so Count below is the filtered count.
            string restriction =
                $"([ReceivedTime]<=\"{DateTime.Now.AddDays(1):g}\" AND [ReceivedTime]>=\"{DateTime.Now.AddMonths(-1):g}\")";
            Microsoft.Office.Interop.Outlook.Items items = folder.Items.Restrict(restriction);

            int itemCount = items.Count;

            sb.AppendLine("Started scanning folder " + folder.Name);

            int resultCount = 0;

            for (int index = 1; index <= itemCount; index++)
            {
                // Items that are not MailItem are neither counted nor paused on.
                var mailItem = items[index] as Microsoft.Office.Interop.Outlook.MailItem;
                if (mailItem != null)
                {
                    // The pause depends on the collection index, not on how many mail items were
                    // seen: with 1,200 items it can happen only at index 500 and 1,000, and only
                    // if those positions hold mail items.
                    if ((index % 500) == 0)
                    {
                        System.Threading.Thread.Sleep(1000);
                    }

                    // A failure reading one item is logged and the scan moves on, and finally
                    // releases the mail item on both paths.
                    try
                    {
                        if (mailItem.Subject != null)
                        {
                            if (mailItem.Subject.IndexOf("a", StringComparison.InvariantCultureIgnoreCase) > -1)
                            {
                                resultCount++;
                            }
                        }

                        continue;
                    }
                    catch (Exception ex)
                    {
                        Logger.LogDebug("ScanFolder outer : " + ex.ToString());
                        continue;
                    }
                    finally
                    {
                        ComHelper.ReleaseComObject(mailItem);
                    }
                }
            }
            sb.AppendLine("Finished scanning folder " + folder.Name + " result count : " + resultCount);
            Folders subFolders = folder.Folders;
            if (subFolders.Count > 0)
            {
                for (int i = 1; i <= subFolders.Count; i++)
                {
                    var subFolder = subFolders[i] as Folder;
                    ScanFolder(sb, subFolder);
                }
            }
        }
    }
}

/*
 * Manual harness that builds an EnterpriseVaultService with default settings and exercises it
 * against the live Outlook session. ScanFolder walks a folder tree, downloads each archived mail
 * item found among items received within a month either side of now, pauses at intervals and
 * releases each item's COM object. MoveItemToTrash looks up one item by a fixed entry ID and moves
 * it to Deleted Items. RunTests calls Block before MoveItemToTrash.
 */
using PhishingReporter.Services.EnterpriseVault;
using Microsoft.Office.Interop.Outlook;
using System;
using System.Threading;
using Exception = System.Exception;
using PhishingReporter.Helper;
using PhishingReporter.Logging;
using PhishingReporter.Extensions;

namespace PhishingReporter.Services.EnterpriseVault
{
    public class EnterpriseVaultTests
    {
        EnterpriseVaultService _service;

        public EnterpriseVaultTests()
        {
            _service = new EnterpriseVaultService(EnterpriseVaultService.GetDefaultSettings());
        }

        public void RunTests()
        {
            Block();
            MoveItemToTrash();
        }

        public void Block()
        {
            bool isBlocking = true;
            while (isBlocking)
            {
                Thread.Sleep(1000);
            }
        }

        void ScanFolder(MAPIFolder folder, string displayName)
        {
            if (!folder.IsFolderAccessible())
            {
                return;
            }

            // Dates use the current culture's general short pattern ({0:g}), a short date plus
            // hours and minutes; the window runs from one month back to one month ahead of now.
            var dateFilter = string.Format("([ReceivedTime]<=\"{0:g}\" AND [ReceivedTime]>=\"{1:g}\")", DateTime.Now.AddMonths(1), DateTime.Now.AddMonths(-1));
            var restricted = folder.Items.Restrict(dateFilter);
            var itemCount = restricted.Count;
            // Outlook collections are 1-based, so the index runs from 1 to Count inclusive; Count
            // is read once before the loop.
            for (var i = 1; i <= itemCount; i++)
            {
                var item = restricted[i] as MailItem;
                if (item != null)
                {
                    // Pauses one second when the index is a multiple of 500 and that item is a
                    // mail item; the index counts all restricted items, not only mail.
                    if (i % 500 == 0)
                    {
                        Thread.Sleep(1000);
                    }

                    try
                    {
                        // Errors are caught per item so one failing download does not stop the
                        // scan; the returned file path is not kept.
                        if (_service.IsMailStoredOnEnterpriseVault(item))
                        {
                            _service.DownloadMailFromEnterpriseVault(item);
                        }
                    }
                    catch (Exception innerEx)
                    {
                        Logger.LogDebug("ScanFolder outer : "+innerEx.ToString());
                    }
                    finally
                    {
                        // Released in finally so references are let go even when the download
                        // throws.
                        ComHelper.ReleaseComObject(item);
                    }
                }
            }

            // recursion
            var folders = folder.Folders;
            // Recurses depth-first into each subfolder with the same date window, passing
            // displayName through unchanged.
            if (folders.Count > 0)
            {
                for (var i = 1; i <= folders.Count; i++)
                {
                    var subFolder = folders[i] as Folder;
                    ScanFolder(subFolder, displayName);
                }
            }
        }

        void MoveItemToTrash()
        {
            try
            {
                // The entry ID is fixed, so the lookup only finds an item in the mailbox that
                // holds it.
                string entryIDToMove = "000000005AE94567777D4A499DF6E39ECEE038630700CF68E7B5B5BE5B438202F58AD705704300000000010C0000CF68E7B5B5BE5B438202F58AD7057043000037FAD6660000";
                NameSpace ns = AddinModule.CurrentInstance.OutlookApp.Session;
                MailItem mail = ns.GetItemFromID(entryIDToMove, string.Empty);
                var subject = mail.Subject;
                var bodyText = mail.Body;
                // Moves the item to the default Deleted Items folder; any failure, including an
                // entry ID that is not found, is logged at debug level.
                mail.Move(AddinModule.CurrentInstance.OutlookApp.GetNamespace("MAPI").GetDefaultFolder(OlDefaultFolders.olFolderDeletedItems));
            }
            catch(Exception ex)
            {
                Logger.LogDebug("MoveItemToTrash : "+ex.ToString());
            }
        }
    }
}

/*
 * Deletes reported mails from the Outlook mailbox; for non-permanent deletes, it first tags them
 * with a warning. It returns the status records for the caller. Each entry ID is resolved in the
 * Outlook session, and a missing item or one that is not a mail item gives ItemNotFound. A
 * permanent delete hard-deletes any Enterprise Vault copy and moves the mail to Deleted Items. It
 * then scans that folder for the moved entry ID and deletes the match, and it counts as Completed
 * only if the scan found it. Otherwise the archive copy is soft-deleted, and the mail is labelled,
 * saved and moved to Deleted Items. Exceptions are recorded as CompletedWithError per action while
 * the loop continues.
 */
using System;
using System.Collections.Generic;
using PhishingReporter.Dto;
using PhishingReporter.Helper;
using PhishingReporter.Logging;
using PhishingReporter.Services.EnterpriseVault;
using PhishingReporter.Services.Investigation.Dto;
namespace PhishingReporter.Modules.Action
{
    public class DeleteAndNotifyAction
    {
        /// <summary>
        /// Built once per instance from the default settings and shared by every action in Process.
        /// </summary>
        private readonly EnterpriseVaultService _enterpriseVaultService;

        /// <summary>
        /// Default costructor
        /// </summary>
        public DeleteAndNotifyAction()
        {
            _enterpriseVaultService = new EnterpriseVaultService(EnterpriseVaultService.GetDefaultSettings());
        }

        /// <summary>
        /// Process the list of actions
        /// </summary>
        /// <param name="actions">List of actions</param>
        /// <returns>delete and notify action list result</returns>
        public List<UpdateActionStatus> Process(List<DeleteAndNotifyActionDto> actions)
        {
            // Fetched once for the whole batch and released by the outer finally, whether the loop
            // ends normally or by an exception.
            var outlookNamespace = AddinModule.CurrentInstance.OutlookApp.Session;
            var actionStatusList = new List<UpdateActionStatus>();

            try
            {
                foreach (var action in actions)
                {
                    // Exceptions rethrown by the permanent-delete branch end up in this try's
                    // catch, which turns them into CompletedWithError for this action only.
                    try
                    {
                        var item = outlookNamespace.GetItemFromID(action.EmailId);

                        if (item == null)
                        {
                            actionStatusList.Add(new UpdateActionStatus
                            {
                                MailId = action.EmailId,
                                InvestigationId = action.InvestigationId,
                                Status = ActionStatus.ItemNotFound
                            });
                            continue;
                        }

                        var mailItem = item as Microsoft.Office.Interop.Outlook.MailItem;
                        if (mailItem == null)
                        {
                            // Unlike the missing-item case, the resolved object that is not a mail
                            // item is released before the loop moves on.
                            ComHelper.ReleaseComObject(item);
                            actionStatusList.Add(new UpdateActionStatus
                            {
                                MailId = action.EmailId,
                                InvestigationId = action.InvestigationId,
                                Status = ActionStatus.ItemNotFound
                            });
                            continue;
                        }

                        if (action.IsPermanentDelete)
                        {
                            // Set only when the scan of Deleted Items finds and deletes the moved
                            // mail. It decides between Completed and ItemNotFound below.
                            var isActionStatusComplated = false;
                            // Holds the entry ID the mail gets in Deleted Items, which the scan
                            // below compares against.
                            string movedEntryId = null;

                            try
                            {
                                try
                                {
                                    // The archive copy is hard-deleted before the local move, so
                                    // an archive failure skips the move and is rethrown as
                                    // CompletedWithError.
                                    if (_enterpriseVaultService.IsEnterpriseVaultEnabled() &&
                                        _enterpriseVaultService.IsMailStoredOnEnterpriseVault(mailItem))
                                        _enterpriseVaultService.HardDeleteEnterpriseVaultMail(mailItem);

                                    var newMailItem = mailItem.Move(AddinModule.CurrentInstance.OutlookApp
                                        .GetNamespace("MAPI").GetDefaultFolder(Microsoft.Office.Interop.Outlook
                                            .OlDefaultFolders.olFolderDeletedItems));

                                    // A null result from Move is reported as ItemNotFound. The
                                    // continue still runs the finally that releases mailItem.
                                    if (newMailItem == null)
                                    {
                                        actionStatusList.Add(new UpdateActionStatus
                                        {
                                            MailId = action.EmailId,
                                            InvestigationId = action.InvestigationId,
                                            Status = ActionStatus.ItemNotFound
                                        });
                                        continue;
                                    }

                                    // Move yields an untyped object, so it is cast to MailItem to
                                    // read the new EntryID. If the moved item is not a mail item,
                                    // the cast throws and the action ends as CompletedWithError.
                                    movedEntryId = ((Microsoft.Office.Interop.Outlook.MailItem)newMailItem).EntryID;
                                    ComHelper.ReleaseComObject(newMailItem);
                                }
                                catch (Exception innerException)
                                {
                                    // A failed archive check or move is logged and passed on, so the
                                    // action is reported as CompletedWithError.
                                    Logger.LogDebug("DeleteAndNotifyAction-Process-IsPermanentDelete inner : " +
                                                         innerException);   
                                    throw;
                                }

                                // The folder is fetched again for the scan; the folder object
                                // passed to Move above is not kept.
                                var deletedItems = AddinModule.CurrentInstance.OutlookApp.GetNamespace("MAPI")
                                    .GetDefaultFolder(Microsoft.Office.Interop.Outlook.OlDefaultFolders
                                        .olFolderDeletedItems);
                                var deletedItemList = deletedItems.Items;
                                // Matches on the moved item's entry ID, so only the moved mail is
                                // deleted; the scan stops there.
                                foreach (var deletedItem in deletedItemList)
                                {
                                    // Entry IDs are compared with string equality, so only an
                                    // exact match is deleted. Items in the folder that are not
                                    // mail items never match and are released as the scan passes
                                    // them.
                                    if (deletedItem is Microsoft.Office.Interop.Outlook.MailItem deletedMail &&
                                        deletedMail.EntryID == movedEntryId)
                                    {
                                        // Deleting an item that is already in Deleted Items
                                        // removes it from the store.
                                        deletedMail.Delete();
                                        isActionStatusComplated = true;
                                        ComHelper.ReleaseComObject(deletedMail);
                                        break;
                                    }
                                    // Each non-matching item is released as soon as it has been
                                    // checked, so the scan keeps no references behind it.
                                    ComHelper.ReleaseComObject(deletedItem);
                                }
                                // Runs after the loop, whether it ended by break or by reaching
                                // the end, and releases the item collection and the folder.
                                ComHelper.ReleaseComObjects(deletedItemList, deletedItems);
                            }
                            catch (Exception outerException)
                            {
                                // Passed on, so the action is reported as CompletedWithError.
                                Logger.LogDebug("DeleteAndNotifyAction-Process-IsPermanentDelete outer : " +
                                                     outerException);
                                throw;
                            }
                            finally
                            {
                                // Runs on all three ways out of the block: the normal end, the
                                // continue after a null move, and a rethrow. In each case mailItem
                                // is released once.
                                ComHelper.ReleaseComObject(mailItem);
                            }

                            // If nothing matched, the result is ItemNotFound even when the archive
                            // copy was already erased.
                            if (!isActionStatusComplated)
                            {
                                actionStatusList.Add(new UpdateActionStatus
                                {
                                    MailId = action.EmailId,
                                    InvestigationId = action.InvestigationId,
                                    Status = ActionStatus.ItemNotFound
                                });
                                continue;
                            }

                            // Reached only when the scan deleted the moved mail.
                            actionStatusList.Add(new UpdateActionStatus
                            {
                                MailId = action.EmailId,
                                InvestigationId = action.InvestigationId,
                                Status = ActionStatus.Completed
                            });
                        }
                        else
                        {
                            // Not caught locally: if the archive soft delete throws, the label is
                            // never applied, and the per-action catch records CompletedWithError.
                            if (_enterpriseVaultService.IsEnterpriseVaultEnabled() &&
                                _enterpriseVaultService.IsMailStoredOnEnterpriseVault(mailItem))
                                _enterpriseVaultService.SoftDeleteEnterpriseVaultMail(mailItem);
                            
                            // Outlook treats Categories as a comma-separated list, so this
                            // replaces any existing categories with two: the configured warning
                            // label and the action's message. For example, label "Suspicious" and
                            // message "Do not open" give "Suspicious,Do not open".
                            mailItem.Categories = $"{AppSettings.WarningLabel},{action.WarningMessage}";
                            // Saved before the move, so the new categories are already stored on
                            // the item when it is carried to Deleted Items.
                            mailItem.Save();

                            // Stays null unless the move throws, and it selects Completed or
                            // CompletedWithError below.
                            string errorMsg = null;
                            try
                            {
                                // A failed move is logged and reported as CompletedWithError; the
                                // label stays saved.
                                mailItem.Move(AddinModule.CurrentInstance.OutlookApp
                                    .GetNamespace("MAPI").GetDefaultFolder(Microsoft.Office.Interop.Outlook
                                        .OlDefaultFolders.olFolderDeletedItems));
                            }
                            catch (Exception e)
                            {
                                errorMsg = e.Message;
                                Logger.LogDebug("DeleteAndNotifyAction-Process-IsNotPermanentDelete : " + e);
                            }

                            // Unlike the soft delete in DeleteAction, no NewEmailId is reported
                            // here, because the result of Move is not read.
                            actionStatusList.Add(new UpdateActionStatus
                            {
                                MailId = action.EmailId,
                                InvestigationId = action.InvestigationId,
                                Status = errorMsg == null ? ActionStatus.Completed : ActionStatus.CompletedWithError,
                                ErrorMsg = errorMsg
                            });
                            ComHelper.ReleaseComObject(mailItem);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Reached for lookup failures, the rethrows from the permanent branch, and
                        // failures in the archive soft delete, the labelling or the save.
                        actionStatusList.Add(new UpdateActionStatus
                        {
                            MailId = action.EmailId,
                            InvestigationId = action.InvestigationId,
                            Status = ActionStatus.CompletedWithError,
                            ErrorMsg = ex.Message
                        });
                        Logger.LogError(
                            "Delete and notify operation problem - InvestigationId : " + action.InvestigationId +
                            " EmailId : " + action.EmailId, ex);
                    }
                }

                // Statuses follow the order of the input actions; a null list throws before the
                // loop, and the finally still runs.
                return actionStatusList;
            }
            finally
            {
                // The session is released here without a null check.
                ComHelper.ReleaseComObject(outlookNamespace);
            }
        }
    }
}

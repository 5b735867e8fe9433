/*
 * Removes reported mails from the Outlook mailbox, one investigation action at a time, and returns
 * the status records for the caller to send back. Each entry ID is resolved through the current
 * Outlook session, and a missing item or one that is not a mail item is reported as ItemNotFound.
 * For a permanent delete, a copy held in the Enterprise Vault archive is hard-deleted first; the
 * mail is then moved to Deleted Items and the moved item is deleted there. Otherwise the archive
 * copy is soft-deleted and the mail is only moved to Deleted Items, with its new entry ID reported
 * back. A failure in one action is recorded as CompletedWithError and the loop goes on to the next
 * action.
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
    public class DeleteAction
    {
        /// <summary>
        /// Built once per instance from the default settings and reused for every action that
        /// Process handles.
        /// </summary>
        private readonly EnterpriseVaultService _enterpriseVaultService;

        /// <summary>
        /// Default costructor
        /// </summary>
        public DeleteAction()
        {
            _enterpriseVaultService = new EnterpriseVaultService(EnterpriseVaultService.GetDefaultSettings());
        }

        /// <summary>
        /// Process delete actions
        /// </summary>
        /// <param name="actions">List of delete action list dto</param>
        /// <returns>List of the Update action status dto for delete action result</returns>
        public List<UpdateActionStatus> Process(List<DeleteActionDto> actions)
        {
            // The session is fetched once and shared by every lookup in the loop; the outer
            // finally releases it even when an exception escapes the loop.
            var outlookNamespace = AddinModule.CurrentInstance.OutlookApp.Session;
            var actionStatusList = new List<UpdateActionStatus>();
            
            try
            {
                // A null list throws here, and the finally still releases the session; an empty
                // list returns an empty status list.
                foreach (var action in actions)
                {
                    // Any exception not handled further in becomes a CompletedWithError status for
                    // this action alone, and the loop moves on to the next action.
                    try
                    {
                        // Acts as the success flag: it stays null unless a step fails, and the
                        // status is Completed only while it is still null.
                        string errorMsg = null;
                        // An exception from this lookup is caught by the per-action catch, while a
                        // null result is reported as ItemNotFound.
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

                        // Meetings, tasks and other non-mail items fail this cast and are reported
                        // as ItemNotFound, the same as a missing item.
                        var mailItem = item as Microsoft.Office.Interop.Outlook.MailItem;
                        if (mailItem == null)
                        {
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
                            try
                            {
                                try
                                {
                                    // Both archive checks must pass before the hard delete runs.
                                    // It runs before the local move, so if the archive service
                                    // throws, the move and delete are skipped and its message
                                    // becomes errorMsg through the catch below.
                                    if (_enterpriseVaultService.IsEnterpriseVaultEnabled() &&
                                        _enterpriseVaultService.IsMailStoredOnEnterpriseVault(mailItem))
                                        _enterpriseVaultService.HardDeleteEnterpriseVaultMail(mailItem);
                                    try
                                    {
                                        // Move returns the item as it now sits in Deleted Items.
                                        // That returned object, not the original mailItem, is the
                                        // one that is deleted and then released.
                                        Microsoft.Office.Interop.Outlook.MailItem newMailItem = mailItem.Move(AddinModule.CurrentInstance.OutlookApp
                                            .GetNamespace("MAPI").GetDefaultFolder(Microsoft.Office.Interop.Outlook
                                                .OlDefaultFolders.olFolderDeletedItems));
                                        // Deleting the moved item from Deleted Items removes it for
                                        // good.
                                        newMailItem.Delete();
                                        ComHelper.ReleaseComObject(newMailItem);
                                    }
                                    catch
                                    {
                                        // If the move or the delete of the moved item throws, the
                                        // original item is deleted instead, which only moves it to
                                        // Deleted Items.
                                        mailItem.Delete();
                                    }
                                }
                                catch (Exception innerException)
                                {
                                    // The action is reported as CompletedWithError, since nothing
                                    // was removed.
                                    errorMsg = innerException.Message;
                                    Logger.LogError(
                                        "IsPermanentDelete inner - InvestigationId : " + action.InvestigationId +
                                        " EmailId : " + action.EmailId, innerException);
                                }
                            }
                            catch (Exception ex)
                            {
                                Logger.LogError(
                                    "IsPermanentDelete outer - InvestigationId : " + action.InvestigationId +
                                    " EmailId : " + action.EmailId, ex);
                            }
                            
                            // The permanent path adds its status only after both try blocks, so a
                            // logged failure still produces a record. NewEmailId is left unset
                            // because the mail no longer exists in the mailbox.
                            actionStatusList.Add(new UpdateActionStatus
                            {
                                MailId = action.EmailId,
                                InvestigationId = action.InvestigationId,
                                Status = errorMsg == null ? ActionStatus.Completed : ActionStatus.CompletedWithError,
                                ErrorMsg = errorMsg
                            });
                            // Released only after the status is built, because the status reads
                            // only the action's fields and not the item.
                            ComHelper.ReleaseComObject(mailItem);
                        }
                        else
                        {
                            // Stays empty when the move fails, so the backend receives
                            // CompletedWithError with an empty NewEmailId in that case.
                            var movedEntryId = string.Empty;
                            // The archive soft delete runs before the move. If it throws, the move
                            // is skipped and errorMsg carries the archive service's message.
                            try
                            {
                                if (_enterpriseVaultService.IsEnterpriseVaultEnabled() &&
                                    _enterpriseVaultService.IsMailStoredOnEnterpriseVault(mailItem))
                                    _enterpriseVaultService.SoftDeleteEnterpriseVaultMail(mailItem);

                                // Moving gives the mail a new entry ID in Deleted Items. That ID
                                // is reported as NewEmailId alongside the original MailId.
                                var movedMailItem = mailItem.Move(AddinModule.CurrentInstance.OutlookApp
                                    .GetNamespace("MAPI").GetDefaultFolder(Microsoft.Office.Interop.Outlook
                                        .OlDefaultFolders.olFolderDeletedItems)) as Microsoft.Office.Interop.Outlook.MailItem;
                                movedEntryId = movedMailItem.EntryID;
                            }
                            catch (Exception e)
                            {
                                errorMsg = e.Message;
                                Logger.LogError(
                                    "IsPermanentDelete false inner - InvestigationId : " + action.InvestigationId +
                                    " EmailId : " + action.EmailId, e);
                            }

                            actionStatusList.Add(new UpdateActionStatus
                            {
                                MailId = action.EmailId,
                                InvestigationId = action.InvestigationId,
                                Status = errorMsg == null ? ActionStatus.Completed : ActionStatus.CompletedWithError,
                                ErrorMsg = errorMsg,
                                NewEmailId = movedEntryId
                            });

                            if (mailItem != null)
                                ComHelper.ReleaseComObject(mailItem);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Catches failures outside the inner handlers, such as an exception from
                        // GetItemFromID, and sends the exception message back with the status.
                        actionStatusList.Add(new UpdateActionStatus
                        {
                            MailId = action.EmailId,
                            InvestigationId = action.InvestigationId,
                            Status = ActionStatus.CompletedWithError,
                            ErrorMsg = ex.Message
                        });
                        Logger.LogError(
                            "IsPermanentDelete false outer - InvestigationId : " + action.InvestigationId +
                            " EmailId : " + action.EmailId, ex);
                    }
                }

                // Statuses are appended in the same order as the input actions.
                return actionStatusList;
            }
            finally
            {
                if (outlookNamespace != null)
                    ComHelper.ReleaseComObject(outlookNamespace);
            }
        }
    }
}

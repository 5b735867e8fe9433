/*
 * Marks reported mails in the Outlook mailbox with a warning label, without moving or deleting
 * them, and returns a status for each action. Each entry ID is resolved through the session: a
 * missing item or one that is not a mail item gives ItemNotFound, and a labelled and saved mail
 * gives Completed. Any exception in one action is recorded as CompletedWithError and the loop
 * continues, and the session is released in a finally block.
 */
using System;
using System.Collections.Generic;
using PhishingReporter.Dto;
using PhishingReporter.Helper;
using PhishingReporter.Logging;
using PhishingReporter.Services.Investigation.Dto;

namespace PhishingReporter.Modules.Action
{
    public class WarningAction
    {
        /// <summary>
        /// List of process operation
        /// </summary>
        /// <param name="actions">List of warning actions</param>
        /// <returns>Warning action list</returns>
        public List<UpdateActionStatus> Process(List<WarningActionDto> actions)
        {
            // Shared by every lookup in the loop and released once in the finally, including when
            // an exception escapes.
            var outlookNamespace = AddinModule.CurrentInstance.OutlookApp.Session;
            var actionStatusList = new List<UpdateActionStatus>();
            
            try
            {
                foreach (var action in actions)
                {
                    try
                    {
                        // An exception from this lookup is caught below and reported as
                        // CompletedWithError, while a null result becomes ItemNotFound.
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

                        // Items that are not mail items are reported as ItemNotFound, the same as
                        // a missing item.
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
                        
                        // This replaces any existing categories with two comma-separated entries:
                        // the configured label first, then the action's message.
                        mailItem.Categories = $"{AppSettings.WarningLabel},{action.WarningMessage}";
                        // Until Save runs, the new categories exist only on the in-memory item. If
                        // Save throws, no status has been added yet, and the catch records
                        // CompletedWithError.
                        mailItem.Save();
                        
                        actionStatusList.Add(new UpdateActionStatus
                        {
                            MailId = action.EmailId,
                            InvestigationId = action.InvestigationId,
                            Status = ActionStatus.Completed,
                        });
                        if (mailItem != null)
                            ComHelper.ReleaseComObject(mailItem);
                    }
                    catch (Exception ex)
                    {
                        // Covers a failed lookup, label or save; the exception message is returned
                        // with the status.
                        actionStatusList.Add(new UpdateActionStatus
                        {
                            MailId = action.EmailId,
                            InvestigationId = action.InvestigationId,
                            Status = ActionStatus.CompletedWithError,
                            ErrorMsg = ex.Message
                        });
                        Logger.LogError(
                            "Warning operation problem - InvestigationId : " + action.InvestigationId + " EmailId : " +
                            action.EmailId, ex);
                    }
                }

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

/*
 * Runs the three kinds of server-ordered mailbox actions for one Outlook account and reports their
 * outcomes back to the investigation service. For each list that has items, Process hands it to
 * the matching action object, then posts the returned results, tagged with the account's address,
 * to the status endpoint for that kind. The lists are handled in a fixed order: warnings, then
 * deletions, then delete-and-notify.
 */
using System.Collections.Generic;
using Microsoft.Office.Interop.Outlook;
using PhishingReporter.Extensions;
using PhishingReporter.Services.Investigation;
using PhishingReporter.Services.Investigation.Dto;

namespace PhishingReporter.Modules.Action
{
    public class ActionProcessor
    {
        private readonly WarningAction _warningActionOperation;
        private readonly DeleteAction _deleteActionOperation;
        private readonly DeleteAndNotifyAction _deleteAndNotifyActionOperation;
        private readonly Account _account;

        /// <summary>
        /// The account is kept only to put its address on each status update; the three action
        /// objects are created once here and reused by every Process call.
        /// </summary>
        public ActionProcessor(Account account)
        {
            _warningActionOperation = new WarningAction();
            _deleteActionOperation = new DeleteAction();
            _deleteAndNotifyActionOperation = new DeleteAndNotifyAction();
            _account = account;
        }

        public void Process(List<Dto.WarningActionDto> warningActions, List<Dto.DeleteActionDto> deleteActions, List<Dto.DeleteAndNotifyActionDto> deleteAndNotifyActions)
        {
            // A null list makes warningActions?.Count null, and null > 0 is false, so null and
            // empty lists are both skipped without calling the service.
            if (warningActions?.Count > 0)
            {
                // The results from the action object are passed unchanged as the Items of the
                // status update below.
                var resultsOfWarningsAction = _warningActionOperation.Process(warningActions);

                var investigationActionRestService = new InvestigationActionRestService();
                investigationActionRestService.UpdateInvestigationWarningActionStatus(
                    new UpdateActionStatusServiceRequest
                    {
                        Email = _account.EmailAddress(),
                        Items = resultsOfWarningsAction
                    });
            }
            if (deleteActions?.Count > 0)
            {
                var resultsOfDeleteAction = _deleteActionOperation.Process(deleteActions);

                var investigationActionRestService = new InvestigationActionRestService();
                investigationActionRestService.UpdateInvestigationDeleteActionStatus(
                    new UpdateActionStatusServiceRequest
                    {
                        Email = _account.EmailAddress(),
                        Items = resultsOfDeleteAction
                    });
            }
            if (deleteAndNotifyActions?.Count > 0)
            {
                var resultsOfDeleteAndNotifyAction = _deleteAndNotifyActionOperation.Process(deleteAndNotifyActions);

                var investigationActionRestService = new InvestigationActionRestService();
                investigationActionRestService.UpdateInvestigationDeleteAndNotifyActionStatus(
                    new UpdateActionStatusServiceRequest
                    {
                        Email = _account.EmailAddress(),
                        Items = resultsOfDeleteAndNotifyAction
                    });
            }
        }
    }
}

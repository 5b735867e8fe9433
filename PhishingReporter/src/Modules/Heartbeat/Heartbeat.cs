/*
 * Polls the backend once for each Outlook account and carries out what it returns. Send posts a
 * heartbeat with environment details, runs any warning and delete actions through ActionProcessor,
 * then starts or stops investigations. Running investigation ids are shared in
 * InvestigationHelper.RunningInvestigationList, capped by AppSettings.ParallelInvestigationCount,
 * and tracked per account in AddInCacheRepository. Each account has its own try block, so one
 * failing account does not stop the rest, and the COM objects used here are released in finally
 * blocks.
 */
using System;
using System.Collections.Generic;
using PhishingReporter.Dto;
using PhishingReporter.Extensions;
using PhishingReporter.Helper;
using PhishingReporter.Logging;
using PhishingReporter.Modules.Action;
using PhishingReporter.Properties;
using PhishingReporter.Services.Heartbeat;
using PhishingReporter.Services.Heartbeat.Dto;

namespace PhishingReporter.Modules.Heartbeat
{
    public class Heartbeat
    {
        public void Send()
        {
            var nameSpace = AddinModule.CurrentInstance.OutlookApp.Session;
            var accounts = nameSpace?.Accounts;
            try
            {
                // The Outlook collection is 1-based; a null collection makes the condition false
                // and skips the loop.
                for (int i = 1; i <= accounts?.Count; i++)
                {
                    var account = accounts[i];
                    if (account == null)
                    {
                        continue;
                    }

                    try
                    {
                        var heartbeatResponse = Post(account.EmailAddress());
                        // A missing or non-success response skips this account's actions and
                        // investigations; the finally block still releases the account.
                        if (heartbeatResponse == null || heartbeatResponse.Status != Resources.SUCCESS)
                        {
                            continue;
                        }
                        var actionProcessor = new ActionProcessor(account);
                        actionProcessor.Process(heartbeatResponse.Data.WarningActions, heartbeatResponse.Data.DeleteActions, heartbeatResponse.Data.DeleteAndNotifyActions);

                        foreach (var investigation in heartbeatResponse.Data.Investigations)
                        {
                            // The cache flag is read before this pass changes anything and is used
                            // by both branches below.
                            var isAdded = AddInCacheRepository.Instance.IsExist(account.EmailAddress(), investigation.InvestigationId);

                            if (investigation.IsInvestigationActive())
                            {
                                // The unlocked check is a quick filter. The count and id tests are
                                // repeated under the lock because another thread may change the
                                // list in between, and only the locked check adds the id. The
                                // cache check is not repeated.
                                if (InvestigationHelper.RunningInvestigationList.Count < AppSettings.ParallelInvestigationCount &&
                                    !InvestigationHelper.RunningInvestigationList.Contains(investigation.InvestigationId) &&
                                    !isAdded)
                                {
                                    // When the locked recheck fails, the investigation is neither
                                    // cached nor started.
                                    lock (InvestigationHelper
                                        .RunningInvestigationList)
                                    {
                                        if (InvestigationHelper.RunningInvestigationList.Count < AppSettings.ParallelInvestigationCount &&
                                            !InvestigationHelper.RunningInvestigationList.Contains(investigation.InvestigationId))
                                        {
                                            InvestigationHelper.RunningInvestigationList.Add(investigation.InvestigationId);
                                        }
                                        else
                                        {
                                            continue;
                                        }
                                    }

                                    Logger.LogInfo($"Investigation start command received for {investigation.InvestigationId}");
                                    // Cached per account after the id is reserved, so later
                                    // heartbeats see isAdded and do not start it again.
                                    AddInCacheRepository.Instance.Add(account.EmailAddress(), investigation.InvestigationId);
                                    Random random = new Random();
                                    // Next(31) returns 0 to 30, so timePeriod for non-Auto
                                    // investigations is 60000 to 90000 ms; for example, 17 gives
                                    // 77000. Auto investigations always use 60000.
                                    var delta = random.Next(31) * 1000;
                                    int deltaTimePeriod = 60000 + delta;
                                    var timePeriod = investigation.InvestigationType == InvestigationType.Auto
                                        ? 60000
                                        : deltaTimePeriod;
                                    var investigationScheduler = new Modules.Investigation.Investigation(account, timePeriod);
                                    investigationScheduler.Start(investigation);
                                }
                            }
                            else
                            {
                                // The stop is issued once: only for a cancelled investigation that
                                // is cached and not yet marked stopped. Other inactive states just
                                // free the running slot below.
                                if (isAdded && investigation.Status == InvestigationStatus.Cancelled && !AddInCacheRepository.Instance.GetItem(account.EmailAddress(), investigation.InvestigationId).IsStopped)
                                {
                                    Logger.LogInfo($"Investigation stop command received for {investigation.InvestigationId}");
                                    AddInCacheRepository.Instance.Stop(account.EmailAddress(), investigation.InvestigationId);
                                }

                                // Every inactive investigation frees its slot, whether or not it
                                // was cached or cancelled.
                                lock (InvestigationHelper
                                    .RunningInvestigationList)
                                {
                                    if (InvestigationHelper.RunningInvestigationList.Contains(investigation.InvestigationId))
                                    {
                                        InvestigationHelper.RunningInvestigationList.Remove(investigation.InvestigationId);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // Errors for one account are logged with its address, and the loop moves
                        // on to the next account.
                        Logger.LogError($"[{account.EmailAddress()}] - heartbeat problem", e);
                    }
                    finally
                    {
                        ComHelper.ReleaseComObject(account);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogError("Heartbeat sending error", e);
            }
            finally
            {
                // Releases the account collection and the session after all accounts have been
                // handled or the loop has failed.
                ComHelper.ReleaseComObjects(accounts, nameSpace);
            }
        }

        private static HeartbeatResponse Post(string email)
        {
            var service = new HeartbeatRestService();
            return service.Create(new HeartbeatRequest
            {
                AddInVersion = AddInEnvironment.AddInVersion,
                AddInDevelopmentVersion = AddInEnvironment.AddInDevelopmentVersion,
                HostName = AddInEnvironment.HostName,
                OsVersion = AddInEnvironment.OsVersion,
                OsLanguage = AddInEnvironment.OsLanguage,
                Email = email,
                OutlookVersion = AddInEnvironment.OutlookVersion,
                OsAccountSid = AddInEnvironment.OsAccountSid
            });
        }
    }
}

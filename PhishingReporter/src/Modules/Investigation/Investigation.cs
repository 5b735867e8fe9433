/*
 * Walks the folder tree of an Outlook account's delivery store, checks each mail received inside
 * an investigation's date window with a SearchManager, and posts the matches to an investigation
 * REST service. Start runs the steps in order: shift the window's dates, count items recursively,
 * register the user with those counts, start the timer, scan, then send final progress and finish.
 * While the scan runs on the calling thread, timer ticks post the analyzed count and read a cache
 * entry that can raise the stop flag the scan checks. A SearchMailCount instance and the two flags
 * are the state the threads share.
 */
using System.Threading;
using Microsoft.Office.Interop.Outlook;
using PhishingReporter.Dto;
using PhishingReporter.Helper;
using PhishingReporter.Logging;
using System;
using System.Timers;
using PhishingReporter.Extensions;
using PhishingReporter.Modules.Search;
using PhishingReporter.Services.Investigation;
using PhishingReporter.Services.Investigation.Dto;
using PhishingReporter.Services.Investigation.Models;
using Account = Microsoft.Office.Interop.Outlook.Account;
using Folder = Microsoft.Office.Interop.Outlook.Folder;
using MailItem = Microsoft.Office.Interop.Outlook.MailItem;
using Timer = System.Timers.Timer;
using Exception = System.Exception;

namespace PhishingReporter.Modules.Investigation
{
    public class Investigation
    {
        private readonly Account _account;
        /// <summary>
        /// CalculateEmailCount fills the total and filtered counts, ScanFolder raises the analyzed
        /// count, and the timer thread reads the analyzed count.
        /// </summary>
        private readonly SearchMailCount _searchMailCount;
        /// <summary>
        /// Set by Start, which also shifts its dates. The timer reads it, which works because the
        /// timer only starts after this is set.
        /// </summary>
        private InvestigationDto _filter;
        private readonly InvestigationRestService _service;
        private readonly Timer _timer;
        /// <summary>
        /// Raised only by CheckInvestigationStatus on the timer thread and never cleared.
        /// ScanFolder checks it before each folder and each mail.
        /// </summary>
        private bool _isStopped;
        /// <summary>
        /// Set once the scan returns, so later ticks stop posting; Start then sends the last
        /// progress update itself.
        /// </summary>
        private bool _isFinished;
        private string _accountEmail;

        /// <summary>
        /// The interval is in milliseconds, as System.Timers.Timer takes. Its Elapsed handler runs on
        /// a thread-pool thread, while the scan runs alongside on the calling thread.
        /// </summary>
        public Investigation(Account account, int interval)
        {
            _account = account;
            _accountEmail = account.EmailAddress();
            _searchMailCount = new SearchMailCount();

            _service = new InvestigationRestService();

            // Created stopped. AutoReset is left at its default, so once started it fires every
            // interval until the finally in Start stops it.
            _timer = new Timer(interval);
            // The address is cached in the constructor so the timer thread can build its
            // request from a plain string rather than calling the account.
            _timer.Elapsed += (sender, args) =>
            {
                // Ticks after a stop or after the scan ends do nothing, so no status checks or
                // progress posts arrive after those points.
                if (!(_isStopped || _isFinished))
                {
                    SendProgressData();
                    CheckInvestigationStatus();
                }
            };
        }

        public void Start(InvestigationDto filter)
        {
            try
            {
                _filter = filter;

                Logger.LogInfo($"Starting investigation - Id : {filter.InvestigationId} ScanType Id : {filter.InvestigationScanTypeId} ");

                Logger.LogInfo($"Investigation dates from API, Start Date : {filter.StartDate} End Date : {filter.EndDate}");

                var rootFolder = _account.DeliveryStore.GetRootFolder();
                // An early return still runs the finally, so the id leaves the running list even
                // though no user was registered and nothing was scanned.
                if (rootFolder == null)
                {
                    return;
                }

                // Update start and end date with user timezone
                var timeDifference = TimeZoneInfo.Local.GetUtcOffset(DateTime.UtcNow);
                // The offset is read once for the current instant and added to both ends. For
                // example, at UTC+3 a start of 09:00 becomes 12:00.
                double difference = timeDifference.TotalHours;
                _filter.StartDate = _filter.StartDate.AddHours(difference);
                _filter.EndDate = _filter.EndDate.AddHours(difference);
                Logger.LogInfo($"Investigation dates calibrated to local machine time, Start Date : {_filter.StartDate} End Date : {_filter.EndDate}");

                // The added hours are subtracted. A value of 2 moves a 12:00 start back to 10:00,
                // and a negative value moves it later.
                if (_filter.StartDateAddedHours != null)
                {
                    _filter.StartDate = _filter.StartDate.AddHours(-_filter.StartDateAddedHours.Value);
                }

                if (_filter.EndDateAddedHours != null)
                {
                    _filter.EndDate = _filter.EndDate.AddHours(-_filter.EndDateAddedHours.Value);
                }

                Logger.LogInfo($"Investigation dates calibrated to added/removed hours, Start Date : {_filter.StartDate} End Date : {_filter.EndDate}");

                Logger.LogDebug($"Account : {_account.EmailAddress()} - Calculate started at {DateTime.UtcNow} (UTC)");
                // Counting comes first so the registration request below can carry both totals.
                CalculateEmailCount(rootFolder);

                Logger.LogDebug($"Account : {_account.EmailAddress()} - Calculate ended at {DateTime.UtcNow} (UTC)");

                // The user is registered before the timer starts, so no progress update can arrive
                // ahead of the registration.
                _service.CreateInvestigationUser(new InvestigationUserRequest()
                {
                    InvestigationId = _filter.InvestigationId,
                    InvestigationScanTypeId = _filter.InvestigationScanTypeId,
                    Email = _account.EmailAddress(),
                    TotalMailCount = _searchMailCount.TotalMailCount,
                    FilteredMailCount = _searchMailCount.FilteredMailCount
                });

                Logger.LogDebug($"Account : {_account.EmailAddress()} - Scan started at {DateTime.UtcNow} (UTC)");
                _timer.Start();

                // ScanFolder catches its own exceptions, so control always reaches the finish
                // steps, even after a stop or a failed folder.
                ScanFolder(rootFolder);
                _isFinished = true;
                Logger.LogDebug($"Account : {_account.EmailAddress()} - Scan ended at {DateTime.UtcNow} (UTC)");
                // Needed because the tick handler now skips work, so without this the service
                // would not receive the final analyzed count.
                SendProgressData();

                _service.FinishInvestigation(new InvestigationFinishedRequest
                {
                    InvestigationId = _filter.InvestigationId,
                    InvestigationScanTypeId = _filter.InvestigationScanTypeId,
                    Email = _account.EmailAddress()
                });
            }
            finally
            {
                // The list is shared, so the check and the removal run under one lock. Because
                // this sits in finally, removal also happens when a service call throws and the
                // exception propagates.
                lock (InvestigationHelper.RunningInvestigationList)
                {
                    if (InvestigationHelper.RunningInvestigationList.Contains(filter.InvestigationId))
                    {
                        InvestigationHelper.RunningInvestigationList.Remove(filter.InvestigationId);
                    }
                }

                // Stopping here ends the ticks on every exit path: normal, early return or
                // exception.
                FunctionHelper.SafeCallAction(() =>
                {
                    _timer.Stop();
                });
            }
        }

        /// <summary>
        /// Recurses depth-first and adds each folder's numbers onto the shared counters. An
        /// inaccessible folder adds nothing, and its subfolders are not visited.
        /// </summary>
        private void CalculateEmailCount(MAPIFolder folder)
        {
            if (!folder.IsFolderAccessible())
            {
                Logger.LogDebug("Folder : " + folder.Name + " is not accessible");
                return;
            }

            var totalFolderItems = folder.Items;
            // Counts every item in the folder, not only mail items.
            _searchMailCount.TotalMailCount += totalFolderItems.Count;

            // The "g" format writes short date and time in the current culture, so seconds are
            // dropped: an end time of 14:35:50 appears as 14:35.
            var restrictString = $"[ReceivedTime]<=\"{_filter.EndDate:g}\" AND [ReceivedTime]>=\"{_filter.StartDate:g}\"";
            var filteredFolderItems = folder.Items.Restrict(restrictString);
            _searchMailCount.FilteredMailCount += filteredFolderItems.Count;

            Logger.LogDebug("Account : " + _account.EmailAddress() + " - FolderName : " + folder.Name + " - " + $"TotalMailCount : {totalFolderItems.Count} - " + $"FilteredMailCount : {filteredFolderItems.Count}");

            var folders = folder.Folders;
            if (folders.Count <= 0)
            {
                return;
            }

            // Outlook COM collections are 1-based, hence the loop from 1 through Count inclusive.
            for (int i = 1; i <= folders.Count; i++)
            {
                var subFolder = folders[i] as Folder;
                CalculateEmailCount(subFolder);
            }
        }

        /// <summary>
        /// The outer catch limits a failure to this folder: its remaining mail and subfolders are
        /// abandoned, but the parent's loop goes on to the next sibling.
        /// </summary>
        private void ScanFolder(MAPIFolder folder)
        {
            try
            {
                if (!folder.IsFolderAccessible())
                {
                    return;
                }

                // Each recursive call returns here once stopped, so the rest of the tree is
                // skipped folder by folder.
                if (_isStopped)
                {
                    Logger.LogInfo("ScanFolder skipped for folder : " + folder.Name + " because investigation " + _filter.InvestigationId + " is stopped");
                    return;
                }

                var restrictString = $"([ReceivedTime]<=\"{_filter.EndDate:g}\" AND [ReceivedTime]>=\"{_filter.StartDate:g}\")";
                var mailItems = folder.Items.Restrict(restrictString);

                // The count is read once, so the loop bound stays the same for this folder.
                var mailItemCount = mailItems.Count;
                var searcher = new SearchManager();

                for (int i = 1; i <= mailItemCount; i++)
                {
                    // Items that are not MailItem are skipped before the analyzed count and the
                    // pause check are reached.
                    if (!(mailItems[i] is MailItem mail))
                    {
                        continue;
                    }

                    if (_isStopped)
                    {
                        Logger.LogInfo("ScanFolder skipped for folder : " + folder.Name + " because investigation " + _filter.InvestigationId + " is stopped");
                        return;
                    }

                    // Raised before searching, so a mail whose search throws still counts as
                    // analyzed.
                    _searchMailCount.AnalyzedMailCount++;

                    // Wait for 1000ms for not hitting Outlook Security Popup
                    if (i % 500 == 0)
                    {
                        Thread.Sleep(1000);
                    }

                    // Declared outside the try so the finally can clean up whatever the search
                    // produced.
                    MailSearchResult searchResult = null;

                    try
                    {
                        try
                        {
                            searchResult = searcher.Search(mail, _filter);

                            // When the search produced an Enterprise Vault copy, the attachment
                            // count comes from that copy. All other fields come from the original
                            // mail.
                            var aMail = searchResult.EnterpriseVaultMailItem != null ? searchResult.EnterpriseVaultMailItem : mail;

                            // Only mails with at least one matching tag are reported.
                            if (searchResult.InvestigationFilterTagList.Count > 0)
                            {
                                var investigationResult = new InvestigationResultRequest
                                {
                                    InvestigationId = _filter.InvestigationId,
                                    InvestigationScanTypeId = _filter.InvestigationScanTypeId,
                                    Email = _account.EmailAddress(),
                                    MailId = mail.EntryID,
                                    FolderName = folder.Name,
                                    FolderType = searchResult.EnterpriseVaultMailItem != null ? FolderType.Stored : folder.GetFolderType(),
                                    SenderIp = mail.GetSenderIp(),
                                    From = mail.GetFromAddress(),
                                    SenderName = mail.SenderName,
                                    Subject = mail.Subject,
                                    AttachmentCount = aMail.Attachments.Count,
                                    ReceivedTime = mail.ReceivedTime,
                                    InvestigationFilterTagList = searchResult.InvestigationFilterTagList
                                };

                                var recipients = mail.GetRecipients(false);
                                foreach (var recipient in recipients)
                                {
                                    investigationResult.Recipients.Add(recipient);
                                }

                                // Results with no sender address are not sent.
                                if (!investigationResult.From.IsNullOrWhitespace())
                                {
                                    _service.CreateInvestigationResult(investigationResult);
                                }
                            }
                        }
                        catch (Exception x)
                        {
                            // A failure for one mail is logged and the loop moves on to the next.
                            Logger.LogDebug("Investigation-ScanFolder : " + x);
                        }
                    }
                    finally
                    {
                        try
                        {
                            // Cleanup runs whether the search matched, found nothing or threw: it
                            // deletes the copy's temporary file, releases the copy, then releases
                            // the mail.
                            if (searchResult != null)
                            {
                                FileHelper.DeleteFileIfExists(searchResult.EnterpriseVaultMailMsgFilePath);
                                ComHelper.ReleaseComObject(searchResult.EnterpriseVaultMailItem);
                            }

                            ComHelper.ReleaseComObject(mail);
                        }
                        catch (Exception x)
                        {
                            Logger.LogDebug("Investigation-ScanFolder-Finally : " + x);
                        }
                    }
                }

                // A folder's subfolders are scanned only after all of its own mail.
                var folders = folder.Folders;
                if (folders.Count <= 0)
                {
                    return;
                }

                for (int i = 1; i <= folders.Count; i++)
                {
                    var subFolder = folders[i] as Folder;
                    ScanFolder(subFolder);
                }
            }
            catch (Exception ex)
            {
                Logger.LogDebug("Investigation-ScanFolder-Outer : " + ex);
            }
        }

        /// <summary>
        /// Called from timer ticks and once at the end of Start. It uses the cached address and
        /// swallows errors, so a tick never throws.
        /// </summary>
        private void SendProgressData()
        {
            try
            {
                _service.UpdateInvestigationProgress(new InvestigationProgressRequest
                {
                    InvestigationId = _filter.InvestigationId,
                    InvestigationScanTypeId = _filter.InvestigationScanTypeId,
                    Email = _accountEmail,
                    AnalyzedMailCount = _searchMailCount.AnalyzedMailCount
                });
            }
            catch (Exception x)
            {
                Logger.LogDebug("SendProgressData : " + x);
            }
        }

        /// <summary>
        /// Stops only when the cache holds an entry for this account address and investigation id
        /// that is marked stopped. A missing entry leaves the scan running.
        /// </summary>
        private void CheckInvestigationStatus()
        {
            try
            {
                if (_account == null)
                {
                    return;
                }

                if (!AddInCacheRepository.Instance.IsExist(_accountEmail, _filter.InvestigationId))
                {
                    return;
                }

                if (AddInCacheRepository.Instance.GetItem(_accountEmail, _filter.InvestigationId).IsStopped)
                {
                    _isStopped = true;
                }
            }
            catch (Exception x)
            {
                Logger.LogDebug("CheckInvestigationStatus : " + x);
            }
        }
    }

    /// <summary>
    /// Plain holder for the three counters, shared between the scan thread and timer ticks without
    /// locking.
    /// </summary>
    public class SearchMailCount
    {
        public int TotalMailCount { get; set; }
        public int FilteredMailCount { get; set; }
        public int AnalyzedMailCount { get; set; }
    }
}

/*
 * Starts background add-in work: Initialize arms a repeating one-minute timer and starts a thread
 * that resets a diagnostic registry value. Each tick sends a heartbeat, and the first tick runs a
 * file-system access check first.
 */
using System;
using System.Threading;
using System.Timers;

using PhishingReporter.Helper;
using PhishingReporter.Logging;
using PhishingReporter.Modules.Heartbeat;

using Timer = System.Timers.Timer;

namespace PhishingReporter
{
    public class AddIn
    {
        private static AddIn _instance;
        public static AddIn Instance => _instance ?? (_instance = new AddIn());

        private bool _isInitialized = false;

        private static bool _isFirstHeartbeat = true;

        public void Initialize()
        {
            if (_isInitialized)
            {
                return;
            }

            // Report ping status every minute
            Timer pingTimer = new Timer();
            pingTimer.Elapsed += OnPingTimedEvent;
            // Milliseconds, so 1000 * 60 = 60000 and the first tick comes one minute after
            // Initialize, not at once.
            pingTimer.Interval = 1000 * 60;
            pingTimer.Enabled = true;

            // Runs off the caller's thread, and any exception is caught and logged inside that
            // method.
            new Thread(SetAddInDiagnosticStatusValue).Start();

            _isInitialized = true;
        }

        private static void OnPingTimedEvent(System.Object source, ElapsedEventArgs e)
        {
            if (_isFirstHeartbeat)
            {
                try
                {
                    CrashButton.CrashButtonHelper.ReportFileSystemAccessCheck();
                }
                finally
                {
                    // Cleared in finally, so the check runs only on the first tick even if it
                    // throws; a throw still skips that tick's heartbeat.
                    _isFirstHeartbeat = false;
                }
            }
            new Heartbeat().Send();
        }

        private static void SetAddInDiagnosticStatusValue()
        {
            try
            {
                Logger.LogDebug("Started SetAddInDiagnosticStatusValue");
                RegistryHelper.SetAddInDiagnosticStatusValueToZero();
                Logger.LogDebug("Finished SetAddInDiagnosticStatusValue");
            }
            catch (Exception e)
            {
                Logger.LogDebug(e.ToString());
            }
        }
    }
}

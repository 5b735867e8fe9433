/*
 * Start runs a one-off startup LogProcessor pass on its own thread and sets up a timer. Each timer
 * tick starts a new thread for a regular LogProcessor pass, and Stop disposes the timer.
 */
using System.Diagnostics;
using System.Threading;
using System.Timers;
using CyviNix.Extensions;
using CyviNix.SystemInformation;

namespace CyviNix.Service
{
    public class Service
    {
        private System.Timers.Timer myTimer;

        public void Start()
        {
            var startupThread = new Thread(ProcessStartup);
            startupThread.Start();

            myTimer = new System.Timers.Timer();
            myTimer.Elapsed += new ElapsedEventHandler(OnPingTimedEvent);
            // 3,600,000 ms is one hour, so the first periodic pass runs an hour after Start.
            myTimer.Interval = 3600000;
            myTimer.Enabled = true;
        }

        public void Stop()
        {
            myTimer.Dispose();
        }

        private static void OnPingTimedEvent(object source, ElapsedEventArgs e)
        {
            var diagnosticThread = new Thread(Process);
            diagnosticThread.Start();
        }

        private static void Process()
        {
            var processor = new LogProcessor();
            processor.Process();
        }

        private static void ProcessStartup()
        {
            var processor = new LogProcessor();
            processor.ProcessStartup();
        }
    }
}

/*
 * Shared, settable holders for the main logger, the network logger and telemetry; each stays null
 * until code assigns it.
 */
using Intel.DSA.CommonCore.Controllers.Telemetry;
using Intel.DSA.CommonCore.Interfaces;

namespace Intel.DSA.CommonCore
{
    public static class Global
    {
        public static ILogging Logging { get; set; }

        public static ILogging NetworkLogging { get; set; }

        public static TelemetryController Telemetry { get; set; }
    }
}

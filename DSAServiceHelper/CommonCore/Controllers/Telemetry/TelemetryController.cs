/*
 * Sends exception reports to DcaTelemetry under the name "Exception", with the version given at
 * construction. Each payload is one tab-separated line: source type, exception type, message,
 * handled flag and source.
 */
using System;
using Intel.DSA.CommonCore.Models.Telemetry;

namespace Intel.DSA.CommonCore.Controllers.Telemetry
{
    public class TelemetryController
    {
        private readonly DcaTelemetry telemetry;
        private readonly string version;

        public TelemetryController(DcaTelemetry telemetry, string version)
        {
            this.telemetry = telemetry;
            this.version = version;
        }

        public void RecordException(Exception exception, Type type)
        {
            // The short form marks the exception as handled and gives no source.
            RecordException(exception, type, true, null);
        }

        public void RecordException(Exception exception, Type type, bool handled, string source)
        {
            telemetry.Record("Exception", version,
                $"{type?.FullName}\t{exception.GetType().FullName}\t{exception.Message}\thandled={handled}\t{source}");
        }
    }
}

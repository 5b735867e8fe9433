using System;
using Intel.DSA.CommonCore.Controllers;

namespace Intel.DSA.CommonCore.Helpers
{
    public static class CrossSolutionCommon
    {
        private const string SAFE_ERROR_LOG = "SafeLogError.log";

        /// <summary>
        /// Logs an error through Global.Logging when it is active, else (e.g. before logging is set
        /// up) to its own file in the DSA log folder.
        /// </summary>
        public static void SafeLogError(string message, Exception exception, Type type)
        {
            if (Global.Logging != null && Global.Logging.IsActive)
            {
                Global.Logging.TraceError(message, exception, type);
                return;
            }

            using (var logging = new LoggingController())
            {
                logging.Initialize(new SettingsReadController().GetDsaLocalLogDirectory(), SAFE_ERROR_LOG, true, true);
                logging.TraceError(message, exception, type);
            }
        }
    }
}

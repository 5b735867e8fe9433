using NLog;
using NLog.Targets;

namespace PhishingReporter.Logging
{
    public static partial class LogHelper
    {
        /// <summary>
        /// Returns the target of the current NLog configuration with that name, or null when there
        /// is none or it is of another type.
        /// </summary>
        public static T GetTarget<T>(string targetName) where T : Target
        {
            return LogManager.Configuration?.FindTargetByName<T>(targetName);
        }
    }
}

/*
 * Gives the log-processing timer period in milliseconds, so a setting of 5 minutes gives 5 × 60 ×
 * 1000 = 300000.
 */
namespace CyviNix.Helper
{
    public static class TimeHelper
    {
        /// <summary>
        /// Constants.TimerIntervalMinute in milliseconds.
        /// </summary>
        public static int GetLogProcessIntervalTime()
        {
            return Constants.TimerIntervalMinute * 60 * 1000;
        }
    }
}

/*
 * Shared constants: the add-in's assembly file name and a timer interval in minutes.
 */
namespace CyviNix
{
    public class Constants
    {
        public const string AddInAssemblyName = "PhishingReporter.dll";
        public const int TimerIntervalMinute = 10;
    }
}

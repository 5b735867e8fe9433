/*
 * Renders a named NLog file target's file name for a blank event and strips slashes; the result is
 * null unless it is a simple-layout file target.
 */
using NLog;
using NLog.Targets;

namespace PhishingReporter.Logging
{
    public static partial class LogHelper
    {
        public static string GetTargetFilename(string targetName)
        {
            return (GetTarget<FileTarget>(targetName)?.FileName as
                NLog.Layouts.SimpleLayout)?.Render(new LogEventInfo()).Replace("/", "");
        }
    }
}

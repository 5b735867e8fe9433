/*
 * Finds the newest Application-log event from the Outlook provider with event ID 45 in the last 96
 * hours. It returns that event's creation time and a boot time parsed from the event's first
 * property text. Both are empty when nothing matches or the read fails.
 */
using CyviNix.Extensions;
using System;
using System.Diagnostics.Eventing.Reader;

namespace CyviNix.SystemInformation
{
    public class AddInTimeInformationOperation
    {
        public static Tuple<string, string> GetOutlookStartupTimeAndAddInBootTime()
        {
            var start = DateTime.Now.AddHours(-96);
            var end = DateTime.Now;

            // The window bounds are converted to UTC in round-trip format because the XPath filter
            // compares them with the event's UTC SystemTime.
            var searchQuery =
                $"*[System/Provider/@Name='Outlook'] and *[System/EventID=45] and *[System[TimeCreated[@SystemTime >= '{start.ToUniversalTime():o}']]] and *[System[TimeCreated[@SystemTime <= '{end.ToUniversalTime():o}']]]";

            var eventLogQuery =
                new EventLogQuery("Application", PathType.LogName, searchQuery)
                {
                    ReverseDirection = true
                };

            try
            {
                using var eventLogReader = new EventLogReader(eventLogQuery);

                // With ReverseDirection set, the first record read is the newest match, so the
                // loop returns on its first iteration.
                for (EventRecord eventRecord; (eventRecord = eventLogReader.ReadEvent()) != null;)
                using (eventRecord)
                {
                    return new Tuple<string, string>(eventRecord.TimeCreated.ToString(),
                        GetAddInBootTime(eventRecord.Properties[0].Value.ToString()));
                }
            }
            catch (Exception e)
            {
                Logger.Instance.Log(Logger.LogLevel.Error, e.ToString());
            }

            return new Tuple<string, string>(string.Empty, string.Empty);
        }

        private static string GetAddInBootTime(string eventText)
        {
            var i = 0;
            // Splitting on both CR and LF characters leaves empty entries between lines, and the
            // two-part checks skip them.
            var splitNewLine = eventText.Split(Environment.NewLine.ToCharArray());

            foreach (var s in splitNewLine)
            {
                try
                {
                    var split = s.Split(':');
                    if (split.Length == 2)
                        if (split[1].Trim().Equals("PhishingReporter.Outlook.Addin"))
                        {
                            // From the line whose value is the add-in name, scans forward for the
                            // first "key: value" line whose key contains Boot. For example, "Boot
                            // Time (Milliseconds): 120" yields "120"; values that contain a colon
                            // split into more than two parts and are skipped.
                            for (var j = i; j < splitNewLine.Length; j++)
                            {

                                var splitBoot = splitNewLine[j].Split(':');
                                if (splitBoot.Length == 2)
                                {
                                    if (splitBoot[0].Contains("Boot"))
                                    {
                                        return splitBoot[1].Trim();
                                    }
                                }

                            }
                        }
                }
                catch (Exception e)
                {
                    Logger.Instance.Log(Logger.LogLevel.Error, e.ToString());
                }

                i++;
            }

            return string.Empty;
        }
    }
}

/*
 * Finds the newest Outlook event 59 in the Application log from the last 96 hours whose text
 * describes the add-in, and pulls out threshold time, time taken and disable reason.
 * GetInformation reads events newest first and returns on the first one where all three parsers
 * find a value; with no such event, or on any read error, it returns null. The three parsers share
 * one method: find the line whose text after a colon equals ProgId, then read an entry a fixed
 * distance below it.
 */
using System;
using System.Diagnostics.Eventing.Reader;
using System.Security.Principal;

namespace CyviNix.SystemInformation
{
    public class AddInDisabledInformationOperation
    {
        /// <summary>
        /// ProgId is the value all three parsers look for in the event text.
        /// </summary>
        private const string ProgId = "PhishingReporter.Outlook.Addin";

        public static AddInDisabledInformation GetInformation()
        {
            // The window is 96 hours, or four days.
            var start = DateTime.Now.AddHours(-96);
            var end = DateTime.Now;
            // Both bounds are converted to UTC and written in round-trip "o" form for comparison
            // against SystemTime.
            var xPathQuery =
                $"*[System/Provider/@Name='Outlook'] and *[System/EventID=59] and *[System[TimeCreated[@SystemTime >= '{start.ToUniversalTime():o}']]] and *[System[TimeCreated[@SystemTime <= '{end.ToUniversalTime():o}']]]";
            // With ReverseDirection, ReadEvent returns the newest events first, so the first
            // record that matches is the most recent one.
            var eventLogQuery = new EventLogQuery(
                "Application",
                PathType.LogName,
                xPathQuery) { ReverseDirection = true };

            try
            {
                // Errors, such as no access to the Application log, land in the empty catch and
                // return null, the same result as finding no match.
                using var eventReader = new EventLogReader(eventLogQuery);

                EventRecord eventRecord;
                while ((eventRecord = eventReader.ReadEvent()) != null)
                using (eventRecord)
                {
                    // An event with no properties, or a null first value, throws here and ends the
                    // search with null.
                    var thresholdTime = GetThresholdTime(eventRecord.Properties[0].Value.ToString());
                    var timeTaken = GetTimeTaken(eventRecord.Properties[0].Value.ToString());
                    var disableReason = GetDisableReason(eventRecord.Properties[0].Value.ToString());

                    // An event missing any of the three fields is skipped, and the loop moves on
                    // to the next older event.
                    if (!string.IsNullOrEmpty(thresholdTime) && !string.IsNullOrEmpty(timeTaken)&& !string.IsNullOrEmpty(disableReason))
                    {
                        return new AddInDisabledInformation
                        {
                            DisableReason = disableReason,
                            ThresholdTime = thresholdTime,
                            TimeTaken = timeTaken,
                            LastDisabledTime = eventRecord?.TimeCreated?.ToUniversalTime()
                        };
                    }
                }
            }
            catch { }

            return null;
        }

        /// <summary>
        /// Environment.NewLine.ToCharArray splits on each newline character separately, so a CRLF
        /// pair leaves an empty entry, and the fixed offset counts array entries rather than text
        /// lines. lineNumber tracks the foreach position, so the offset is relative to the matching
        /// entry.
        /// </summary>
        private static string GetThresholdTime(string eventText)
        {
            var lineNumber = 0;
            var lines = eventText.Split(Environment.NewLine.ToCharArray());
            foreach (var item in lines)
            {
                try
                {
                    // Only lines with exactly one colon qualify; a value that itself holds a
                    // colon, such as 12:30, splits into three parts and is rejected.
                    var splittedItems = item.Split(':');
                    if (splittedItems.Length == 2)
                    {
                        if (splittedItems[1].Trim().Equals(ProgId))
                        {
                            // If seven entries below the match runs past the end of the array, the
                            // index throws, the per-line catch swallows it, and the scan
                            // continues.
                            var thresholdTime = lines[lineNumber + 7];
                            var thresholdSplitted = thresholdTime.Split(':');
                            if (thresholdSplitted.Length == 2)
                            {
                                return thresholdSplitted[1].Trim();
                            }

                        }
                    }
                }
                catch { }

                lineNumber = lineNumber + 1;
            }

            return string.Empty;
        }

        /// <summary>
        /// Uses the same scan as GetThresholdTime, but reads the value eight entries below the
        /// matching line.
        /// </summary>
        private static string GetTimeTaken(string eventText)
        {
            var lineNumber = 0;
            var lines = eventText.Split(Environment.NewLine.ToCharArray());
            foreach (var item in lines)
            {
                try
                {
                    var splittedItems = item.Split(':');
                    if (splittedItems.Length == 2)
                    {
                        if (splittedItems[1].Trim().Equals(ProgId))
                        {
                            var timeTaken = lines[lineNumber + 8];
                            var timeTakenSplitted = timeTaken.Split(':');
                            if (timeTakenSplitted.Length == 2)
                            {
                                return timeTakenSplitted[1].Trim();
                            }

                        }
                    }
                }
            
                catch { }
                lineNumber = lineNumber + 1;
            }
            return string.Empty;
        }

        /// <summary>
        /// Uses the same scan again, with the value nine entries below the matching line.
        /// </summary>
        private static string GetDisableReason(string eventText)
        {
            var lineNumber = 0;
            var lines = eventText.Split(Environment.NewLine.ToCharArray());
            foreach (var item in lines)
            {
                try
                {
                    var splittedItems = item.Split(':');
                    if (splittedItems.Length == 2)
                    {
                        if (splittedItems[1].Trim().Equals(ProgId))
                        {
                            var disableReason = lines[lineNumber + 9];
                            var disableReasonSplitted = disableReason.Split(':');
                            if (disableReasonSplitted.Length == 2)
                            {
                                return disableReasonSplitted[1].Trim();
                            }

                        }
                    }
                }
               
                catch { }
                lineNumber = lineNumber + 1;
            }
            return string.Empty;
        }
    }
}

/*
 * Runs the two event-log readers in-process against XML events written to a fresh temporary
 * folder, and checks which saved event each one picks by provider, event ID and age. Each test
 * points EVENTLOG_DIR at its own new folder before reading, so the readers see only that test's
 * events.
 */
using System;
using System.IO;
using CyviNix.SystemInformation;
using Xunit;

namespace CyviNix.Tests
{
    /// <summary>
    /// The event-log operations as the pass calls them, reading saved events (EVENTLOG_DIR is set
    /// here only, so these run one after another).
    /// </summary>
    public class EventTextTests
    {
        private static string Folder()
        {
            var folder = Path.Combine(Path.GetTempPath(), "cyvinix-events-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            // The variable is process-wide, so each call replaces the folder seen by every reader
            // in the process, not only this test's.
            Environment.SetEnvironmentVariable("EVENTLOG_DIR", folder);
            return folder;
        }

        [Theory]
        [InlineData("slow", "2000")]
        [InlineData("slow at 10:00", "1500")]
        public void DisabledDetailsComeFromTheNewestCompleteOutlookEvent59WithinFourDays(string newestReason, string timeTaken)
        {
            var folder = Folder();
            // With the folder still empty, the reader returns null rather than throwing.
            Assert.Null(AddInDisabledInformationOperation.GetInformation());
            // At 100 hours old this event lies outside the four days the test name gives, so its
            // time 9 never appears; the Office event and the ID 45 event are ignored too.
            Machine.Event(folder, "Outlook", 59, 100, Texts.Disabled("9", "too old"));
            var older = Machine.Event(folder, "Outlook", 59, 3, Texts.Disabled("1500", "slow"));
            var newest = Machine.Event(folder, "Outlook", 59, 1, Texts.Disabled("2000", newestReason));
            Machine.Event(folder, "Office", 59, 0.5, Texts.Disabled("7", "other provider"));
            Machine.Event(folder, "Outlook", 45, 0.5, Texts.Disabled("8", "other event"));

            var info = AddInDisabledInformationOperation.GetInformation();

            // The threshold is 1000 in both cases. When the newest reason is "slow at 10:00", the
            // expected values come from the 3-hour-old event instead, so that newest event is
            // passed over.
            Assert.Equal("1000|" + timeTaken + "|slow", info.ThresholdTime + "|" + info.TimeTaken + "|" + info.DisableReason);
            Assert.Equal(timeTaken == "2000" ? newest : older, info.LastDisabledTime);
            Directory.Delete(folder, true);
        }

        [Fact]
        public void BootTimeIsTheFirstBootLineFromTheAddInInTheNewestOutlookEvent45()
        {
            var folder = Folder();
            // When there are no events, the result is a pair of empty strings.
            Assert.Equal(Tuple.Create("", ""), AddInTimeInformationOperation.GetOutlookStartupTimeAndAddInBootTime());
            Machine.Event(folder, "Outlook", 45, 5, Texts.Loaded("12"));
            // The newest event holds another add-in's boot line first, and the expected 78 shows
            // the reader matches the add-in instead of taking the first boot line.
            var newest = Machine.Event(folder, "Outlook", 45, 2, "Name: Other\nProgID: Other.Addin\nBoot Time (Milliseconds): 5\n\n" + Texts.Loaded("78"));

            // The startup time is the event's UTC time converted to local time and formatted with
            // the default ToString.
            Assert.Equal(Tuple.Create(newest.ToLocalTime().ToString(), "78"), AddInTimeInformationOperation.GetOutlookStartupTimeAndAddInBootTime());
            Directory.Delete(folder, true);
        }
    }
}

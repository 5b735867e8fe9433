namespace CyviNix.Tests
{
    /// <summary>
    /// Event texts in the line layout the service reads: the add-in's ProgID line, then its details.
    /// </summary>
    internal static class Texts
    {
        private const string AddIn = "Name: Phishing Reporter\nDescription: Phishing Reporter\nProgID: PhishingReporter.Outlook.Addin\nGUID: {6A0C1C1E-0000-0000-0000-000000000001}\nLoad Behavior: 3\nHKLM: 1\nLocation: mscoree.dll\n";

        public static string Loaded(string bootTime) =>
            "Outlook loaded the following add-in(s):\n\n" + AddIn + "Boot Time (Milliseconds): " + bootTime;

        public static string Disabled(string timeTaken, string reason) =>
            "Outlook disabled the following add-in(s):\n\n" + AddIn + "Policy Exception (Allow List): 0\nPolicy Exception (Never Disable): 0\n" +
            "Threshold Time (Milliseconds): 1000\nTime Taken (Milliseconds): " + timeTaken + "\nDisabled Reason: " + reason;
    }
}

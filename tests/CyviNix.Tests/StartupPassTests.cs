/*
 * Runs the real startup pass against seeded Machines and checks three outputs together: the JSON
 * posted to the server, the service log, and the registry values the pass writes back. The first
 * test seeds boot and disable events plus an oversized log file. The second seeds a WOW6432Node
 * add-in key. The theory varies IsEnableAddIn and the starting LoadBehavior to show when the pass
 * leaves the registry untouched.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace CyviNix.Tests
{
    public class StartupPassTests
    {
        /// <summary>
        /// This is the per-user key where the pass records AddInDiagnosticStatus.
        /// </summary>
        private const string Status = Machine.UserKey + @"IxvevanLabs\PhishingReporter.Outlook.Addin";
        private const string HklmAddin = @"LocalMachine\SOFTWARE\Microsoft\Office\Outlook\Addins\PhishingReporter.Outlook.Addin";

        [Fact]
        public void StartupPassPostsLogsAndReenablesTheAddIn()
        {
            using (var m = new Machine())
            {
                var loaded = Machine.Event(m.Events, "Outlook", 45, 2, Texts.Loaded("78"));
                // This event is 120 hours old. The expected 78 comes from the 2-hour-old event, so
                // this older one must be passed over.
                Machine.Event(m.Events, "Outlook", 45, 120, Texts.Loaded("99"));
                var disabled = Machine.Event(m.Events, "Outlook", 59, 3, Texts.Disabled("1500", "This add-in caused Outlook to start slowly."));
                Directory.CreateDirectory(Path.GetDirectoryName(m.LogFile));
                // 2097153 bytes is one more than 2 MiB. Finding no "xxxx" in the log afterwards
                // shows that this content is gone from LogFile after the pass.
                File.WriteAllText(m.LogFile, new string('x', 2097153));

                var log = m.RunStartupPass();

                var posted = m.Posted();
                // The four profile keys yield two distinct addresses, with the Outlook Data File
                // entry left out. The per-account list below keeps the duplicate.
                Assert.Equal(new[] { "alice@example.com", "bob@example.com" }, posted["Emails"].ToObject<string[]>());
                var addIn = posted["AddInInformation"];
                Assert.Equal("16.0.4266.1001|x64|True", addIn["OutlookVersion"] + "|" + addIn["OutlookArchitecture"] + "|" + addIn["IsAddInInstalled"]);
                Assert.Equal(FileVersionInfo.GetVersionInfo(m.AddInDll).FileVersion, (string)addIn["AddInVersion"]);
                // BootTime comes from the 2-hour-old event 45, and its UTC time is expected as
                // local time.
                Assert.Equal("78|" + loaded.ToLocalTime(), addIn["BootTime"] + "|" + addIn["OutlookLastStartupTime"]);
                var off = addIn["AddInDisabledInformation"];
                // LastDisabledTime is the returned UTC value formatted as dd/MM/yyyy HH:mm, with
                // no conversion to local time.
                Assert.Equal("1000|1500|This add-in caused Outlook to start slowly.|" + disabled.ToString("dd/MM/yyyy HH:mm"),
                    off["ThresholdTime"] + "|" + off["TimeTaken"] + "|" + off["DisableReason"] + "|" + off["LastDisabledTime"]);
                var account = posted["OsAccounts"].Single();
                // LoadBehaviorValue reports the seeded 2, although the key holds 3 after the pass.
                // The disabled-items flag comes from the seeded DisabledItems entry.
                Assert.Equal(Machine.Sid + "|2|True|alice", account["SId"] + "|" + account["LoadBehaviorValue"] + "|" + account["IsAddInInDisabledItems"] + "|" + account["LogonName"]);
                Assert.Equal(new[] { "alice@example.com", "alice@example.com", "bob@example.com" }, account["Emails"].Select(e => (string)e["Email"]).OrderBy(e => e));
                // The CompanyId setting travels as a request header.
                Assert.Contains("X-IR-COMPANY-ID: c0ffee", m.RequestLog());

                Assert.Contains("|SId:" + Machine.Sid + "|LoadBehaviorValue:2|IsAddInInDisabledItems:True|LogonName:alice|Email:alice@example.com|", log);
                Assert.DoesNotContain("xxxx", log);

                // After the pass the per-user LoadBehavior is 3, the status is 1, the machine-wide
                // LoadBehavior is 3, and a DoNotDisableAddinList entry exists.
                Assert.Equal("3", m.Value(Machine.AddinKey, "LoadBehavior"));
                Assert.Equal("1", m.Value(Status, "AddInDiagnosticStatus"));
                Assert.Equal("3", m.Value(HklmAddin, "LoadBehavior"));
                Assert.Equal("1", m.Value(Machine.UserKey + @"Microsoft\Office\16.0\Outlook\Resiliency\DoNotDisableAddinList", "PhishingReporter.Outlook.Addin"));
            }
        }

        [Fact]
        public void MachineLoadBehaviorOfThe32BitAddInIsReadFromWow6432NodeOnA64BitOs()
        {
            using (var m = new Machine())
            {
                // Only the WOW6432Node key is seeded, and the Machine sets Bitness to x64, so the
                // posted value 3 shows the pass read this view.
                m.Key(@"LocalMachine\SOFTWARE\WOW6432Node\Microsoft\Office\Outlook\Addins\PhishingReporter.Outlook.Addin", ("LoadBehavior", "int", "3"));

                var log = m.RunStartupPass();

                Assert.Equal("3", (string)m.Posted()["AddInInformation"]["HklmLoadBehaviorValue"]);
                Assert.Contains("|AddInLoadLoadBehaviorValue(HKLM):3|", log);
            }
        }

        [Theory]
        [InlineData("false", 2, "2", null, null)]
        [InlineData("TRUE", 3, "3", "0", "3")]
        public void ReenablingFollowsIsEnableAddInAndTheCurrentValue(string isEnableAddIn, int loadBehavior, string expected, string status, string hklm)
        {
            using (var m = new Machine(loadBehavior))
            {
                m.Setting("IsEnableAddIn", isEnableAddIn);
                m.RunStartupPass();

                // The post happens in both cases, whatever is done to the registry.
                Assert.Single(m.Requests("POST_diagnostic"));
                Assert.Equal(expected, m.Value(Machine.AddinKey, "LoadBehavior"));
                Assert.Equal(status, m.Value(Status, "AddInDiagnosticStatus"));
                Assert.Equal(hklm, m.Value(HklmAddin, "LoadBehavior"));
            }
        }
    }
}

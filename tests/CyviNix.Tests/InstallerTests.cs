/*
 * Drives the InstallUtil stub under Mono against a throw-away Machine. It checks the service
 * lifecycle through the record the sc stub writes under SERVICES_DIR and through the /proc entry
 * of the recorded pid. One test follows install through the first diagnostic post and the add-in
 * re-enable, then on to a clean uninstall. The other checks order at the moment installutil exits:
 * after install the service record must already exist, and after uninstall the service process
 * must already be gone.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace CyviNix.Tests
{
    public class InstallerTests
    {
        private static string Run(ProcessStartInfo start)
        {
            using (var process = Process.Start(start))
            {
                // Both streams are joined into the assertion message, so a non-zero exit shows
                // everything the tool printed.
                var output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
                process.WaitForExit();
                Assert.True(process.ExitCode == 0, output);
                return output;
            }
        }

        [Fact]
        public void InstallRegistersAndStartsTheServiceAndUninstallRemovesIt()
        {
            using (var m = new Machine())
            {
                var installUtil = Path.Combine(Machine.Built("stubs/InstallUtil"), "InstallUtil.exe");
                var exe = Path.Combine(m.Install, "CyviNix.exe");
                var record = Path.Combine(m.Services, "CyviNix.service");

                Run(m.Start(installUtil, "CyviNix.exe", m.Install));

                // The sc stub adds a pid= line only once the service has started, so this one wait
                // covers both creation and start.
                Assert.True(Machine.WaitFor(() => File.Exists(record) && File.ReadAllText(record).Contains("pid=")), "service not started");
                var lines = File.ReadAllLines(record);
                // The first four lines record the create arguments in order, and binPath holds the
                // quoted exe path inside the install folder.
                Assert.Equal(new[] { "name=CyviNix", "binPath=\"" + exe + "\"", "displayName=Phishing Reporter Diagnostic Service", "start=auto" }, lines.Take(4));
                var proc = "/proc/" + lines.Single(l => l.StartsWith("pid=")).Substring(4);
                Assert.True(Machine.WaitFor(() => m.Requests("POST_diagnostic").Length == 1), "no startup pass");
                var addIn = m.Posted()["AddInInformation"];
                Assert.Equal("True|" + FileVersionInfo.GetVersionInfo(m.AddInDll).FileVersion, addIn["IsAddInInstalled"] + "|" + addIn["AddInVersion"]);
                // The Machine seeds LoadBehavior as 2, so a 3 here shows that the running service
                // re-enabled the add-in.
                Assert.True(Machine.WaitFor(() => m.Value(Machine.AddinKey, "LoadBehavior") == "3"), "add-in not re-enabled");

                // Uninstall runs from Root, outside the folder it must empty, and is given the
                // quoted exe path.
                var output = Run(m.Start(installUtil, "/u \"" + exe + "\"", m.Root));

                // Allows up to 30 seconds for the record, the service process and every install
                // file to be gone. On failure the message lists what remains, leaving out the
                // server's data folder.
                Assert.True(Machine.WaitFor(() => !File.Exists(record) && !Directory.Exists(proc) && !Directory.EnumerateFileSystemEntries(m.Install).Any(), 30),
                    output + string.Join(",", Directory.EnumerateFileSystemEntries(m.Root, "*", SearchOption.AllDirectories).Where(f => !f.Contains("data"))));
            }
        }

        /// <summary>
        /// State the moment installutil has exited, before the commands it started could end on their own.
        /// </summary>
        private static string[] AtExit(ProcessStartInfo start, string record)
        {
            using (var process = Process.Start(start))
            {
                process.WaitForExit();
                return File.Exists(record) ? File.ReadAllLines(record) : new string[0];
            }
        }

        /// <summary>
        /// A killed process that is not yet reaped has no command line.
        /// </summary>
        private static bool Runs(string proc)
        {
            try
            {
                // An empty cmdline counts as not running. A /proc entry that is already gone
                // throws a file or directory exception, both of which derive from IOException and
                // are caught below.
                return File.ReadAllText(proc + "/cmdline").Length > 0;
            }
            catch (IOException)
            {
                return false;
            }
        }

        [Fact]
        public void InstallRegistersBeforeStartingAndUninstallStopsBeforeEmptyingTheFolder()
        {
            using (var m = new Machine())
            {
                var installUtil = Path.Combine(Machine.Built("stubs/InstallUtil"), "InstallUtil.exe");
                var record = Path.Combine(m.Services, "CyviNix.service");

                // Contains here is the LINQ test over lines, so the exact line name=CyviNix must
                // exist when installutil returns.
                Assert.True(AtExit(m.Start(installUtil, "CyviNix.exe", m.Install), record).Contains("name=CyviNix"), "installutil ended before sc created the service");
                Assert.True(Machine.WaitFor(() => File.Exists(record) && File.ReadAllText(record).Contains("pid=")), "service not started");
                var proc = "/proc/" + File.ReadAllLines(record).Single(l => l.StartsWith("pid=")).Substring(4);

                AtExit(m.Start(installUtil, "/u \"" + Path.Combine(m.Install, "CyviNix.exe") + "\"", m.Root), record);
                // This is checked right after uninstall exits, so a service still running at that
                // point means the folder was emptied first.
                Assert.False(Runs(proc), "installutil emptied the folder while the service still ran");
            }
        }
    }
}

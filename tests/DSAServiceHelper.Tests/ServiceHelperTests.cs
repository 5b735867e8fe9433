/*
 * Runs the built helper executable as a child process under Mono and checks its exit code, its
 * standard output and the log it writes. Each test gets its own temporary work folder, which
 * serves as ProgramData and as the .NET root, so logs and runtime detection never touch the
 * machine's real folders. Run assembles the child's environment so that programs the helper starts
 * come from folders beside the test binaries. Those programs print to the same output. The last
 * test calls the install controller in-process instead, against a one-shot local HTTP listener
 * that serves the download.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Intel.DSA.CommonCore.Controllers;
using Intel.DSA.CommonCore.Controllers.Computer;
using Intel.DSA.CommonCore.Controllers.Telemetry;
using Intel.DSA.CommonCore.Models.Telemetry;
using Intel.DSA.CommonCore.WcfModels;
using Xunit;

namespace DSAServiceHelper.Tests
{
    // Runs the built DSAServiceHelper.exe under Mono as a user does, with the stand-ins the build
    // laid out beside it: explorer/ on PATH, ProgramFilesX86/ as Program Files (x86).
    public class ServiceHelperTests : IDisposable
    {
        /// <summary>
        /// The assembly's code base URI is turned into a local path, and its directory is where the
        /// helper executable and its sibling folders are looked for.
        /// </summary>
        private static readonly string BinDir = Path.GetDirectoryName(new Uri(typeof(ServiceHelperTests).Assembly.CodeBase).LocalPath);
        /// <summary>
        /// -1 masked to one byte is 255, which is what the test process reads back when the helper
        /// exits with -1.
        /// </summary>
        private static readonly int Failed = -1 & 0xFF; // exit codes reach the caller as one byte

        /// <summary>
        /// xUnit creates a new instance for every test, so each test gets a fresh folder with a
        /// unique GUID name; Dispose deletes it with everything in it.
        /// </summary>
        private readonly string work = Path.Combine(Path.GetTempPath(), "dsahelper-" + Guid.NewGuid().ToString("N"));

        public ServiceHelperTests() => Directory.CreateDirectory(work);

        public void Dispose() => Directory.Delete(work, true);

        /// <summary>
        /// The helper writes its logs under ProgramData, which Run points at the work folder, and
        /// the file name depends on whether the current user is in the Administrators role.
        /// </summary>
        private string LogFile => Path.Combine(work, "Intel", "DSA", "Logs",
            new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator)
                ? "ServiceHelperAdmin.log" : "ServiceHelper.log");

        /// <summary>
        /// Null when the helper never created the log, so tests that read it assume some log was
        /// written.
        /// </summary>
        private string Log => File.Exists(LogFile) ? File.ReadAllText(LogFile) : null;

        /// <summary>
        /// Only the dotNet8 flag changes between cases: it creates the 8.0.0 shared runtime folder
        /// under the private DOTNET_ROOT, or leaves that root empty.
        /// </summary>
        private (int Code, string Output) Run(bool dotNet8, params string[] args)
        {
            var dotnetRoot = Path.Combine(work, "dotnet");
            if (dotNet8)
                Directory.CreateDirectory(Path.Combine(dotnetRoot, "shared", "Microsoft.NETCore.App", "8.0.0"));
            // Every argument is wrapped in double quotes so a path with spaces, such as the
            // open-folder case, reaches the helper as one argument.
            var info = new ProcessStartInfo("mono", string.Join(" ", new[] { Path.Combine(BinDir, "DSAServiceHelper.exe") }.Concat(args).Select(a => $"\"{a}\"")))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            // Mono's path mapping lets the helper's Windows-style paths resolve on a
            // case-sensitive file system.
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            info.EnvironmentVariables["ProgramData"] = work;
            info.EnvironmentVariables["DOTNET_ROOT"] = dotnetRoot;
            // Program Files (x86) points at the folder shipped beside the tests, so the tray and
            // DCA executables the helper launches are the ones in that folder.
            info.EnvironmentVariables["ProgramFiles(x86)"] = Path.Combine(BinDir, "ProgramFilesX86");
            // The explorer folder is put first on PATH, with the Unix ':' separator, so its
            // explorer is found before any other.
            info.EnvironmentVariables["PATH"] = Path.Combine(BinDir, "explorer") + ":" + Environment.GetEnvironmentVariable("PATH");
            using (var process = Process.Start(info))
            {
                // The programs the helper starts share its output, so this also waits for them.
                var output = process.StandardOutput.ReadToEndAsync();
                // Reading starts before the wait so the child cannot block on a full output pipe;
                // if either wait times out after 60 s, the test fails instead of hanging.
                Assert.True(process.WaitForExit(60000) && output.Wait(60000), "helper did not finish");
                // ExitCode holds only the low byte, which is why failures compare against Failed.
                return (process.ExitCode, output.Result);
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void InstallStartup_StartsTrayAndOpensDsaPageOnlyWithDotNet8(bool dotNet8)
        {
            var (code, output) = Run(dotNet8, "installstartup");
            Assert.Equal(0, code);
            // Exactly one output line may report the tray start, and it must come from the x86
            // install path whether or not .NET 8 is present.
            Assert.Contains(@"Driver and Support Assistant/x86/", output.Split('\n').Single(l => l.StartsWith("DSATray: started")));
            // The local DSA page is opened only when the .NET 8 folder exists.
            Assert.Equal(dotNet8, output.Contains("explorer: open URL http://127.0.0.1:8080/dsa/"));
        }

        [Fact]
        public void OpenIcip_ExitCodeIsTheStartedDcaPid()
        {
            var (code, output) = Run(true, "openicip");
            // The helper exits with the process id of the DCA it started, so the id is parsed from
            // the line DCA printed.
            var pid = int.Parse(Regex.Match(output, @"DCA: started \(pid (\d+)\)").Groups[1].Value);
            // Only the low byte survives as an exit code: pid 4660 (0x1234) gives 4660 & 0xFF =
            // 52, while the log below holds the full id.
            Assert.Equal(pid & 0xFF, code);
            Assert.Contains($"Exiting with exit code {pid}", Log);
        }

        [Fact]
        public void OpenIcip_WithoutDotNet8_FailsBeforeStarting()
        {
            var (code, output) = Run(false, "openicip");
            Assert.Equal(Failed, code);
            Assert.DoesNotContain("DCA: started", output);
        }

        [Theory]
        [InlineData("folder with space", true)]
        [InlineData("missing", false)]
        public void OpenFolder_OpensOnlyExistingFolderInExplorer(string name, bool exists)
        {
            var dir = Path.Combine(work, name);
            if (exists)
                Directory.CreateDirectory(dir);
            // The "folder with space" row also checks that Run's quoting keeps the path together.
            var (code, output) = Run(true, "openfolder", dir);
            Assert.Equal(exists ? 0 : Failed, code);
            Assert.Equal(exists, output.Contains($"explorer: open folder {dir} (exists)"));
            Assert.Equal(!exists, Log.Contains("OpenFolder: Failed System.Exception: Invalid directory specified"));
        }

        [Fact]
        public void NoArgument_FailsWithoutLog()
        {
            Assert.Equal(Failed, Run(true).Code);
            // No Intel folder under ProgramData means the helper failed before it created any log.
            Assert.False(Directory.Exists(Path.Combine(work, "Intel")));
        }

        [Fact]
        public void UnknownCommand_FailsWithWarningInLog()
        {
            Assert.Equal(Failed, Run(true, "bogus").Code);
            Assert.Contains("WARN Program: Invalid command bogus", Log);
        }

        [Theory]
        [InlineData("install", "Install: Failed for 5")]
        [InlineData("stoptray", "Failed to stop tray")]
        [InlineData("openfolderdialog", "Failed to tell service that OpenFolderDialog failed")]
        [InlineData("restarttraylogging", "RestartLogging failed")]
        [InlineData("updatetraylanguage", "UpdateLanguage failed")]
        public void PipeCommands_WithoutServiceOrTray_FailAndLog(string command, string logged)
        {
            // Every command gets "5" as its argument. With no service or tray listening, each one
            // fails and logs its own message.
            Assert.Equal(Failed, Run(true, command, "5").Code);
            Assert.Contains(logged, Log);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public async Task InstallStart_RunsDownloadedInstallerOnlyWhenHashMatches(bool rightHash)
        {
            // The payload is a real executable from the shipped folder, so the installer has
            // something it can run once the hash check passes.
            var payload = File.ReadAllBytes(Path.Combine(BinDir, "ProgramFilesX86", "Intel", "Driver and Support Assistant", "DCA", "DCA.exe"));
            // Binding a listener to port 0 lets the OS pick a free port, which is read back and
            // released for the HttpListener to take.
            var listenerPort = ((Func<int>)(() => { var l = new TcpListener(IPAddress.Loopback, 0); l.Start(); var p = ((IPEndPoint)l.LocalEndpoint).Port; l.Stop(); return p; }))();
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{listenerPort}/");
            listener.Start();
            // Serves exactly one request. Because serve is awaited in both branches, the installer
            // has to download the file even when the hash is wrong, or the test blocks on
            // GetContext.
            var serve = Task.Run(() =>
            {
                var context = listener.GetContext();
                context.Response.OutputStream.Write(payload, 0, payload.Length);
                context.Response.Close();
            });
            try
            {
                // The expected hash is the payload's SHA-256 as upper-case hex without dashes.
                var hash = BitConverter.ToString(SHA256.Create().ComputeHash(payload)).Replace("-", "");
                var detail = new InstallDetail
                {
                    FileUrl = $"http://127.0.0.1:{listenerPort}/setup.exe",
                    FileName = "setup.exe",
                    FileSize = payload.Length,
                    FileHash = rightHash ? hash : new string('0', hash.Length),
                    InstallOptions = "/quiet",
                };
                // Install runs in this process, so ProgramData is set here rather than in a child
                // environment, which is what places Telemetry.log under the work folder.
                Environment.SetEnvironmentVariable("ProgramData", work);
                var install = new Install(new NoLogging(), new TelemetryController(new DcaTelemetry(), "1.0"));
                // On a matching hash Start must return a positive number; on a mismatch it throws
                // InvalidDataException, and the telemetry controller must have logged that
                // exception type.
                if (rightHash)
                    Assert.True(install.Start(777000 + listenerPort, detail) > 0);
                else
                {
                    Assert.Throws<InvalidDataException>(() => install.Start(777000 + listenerPort, detail));
                    Assert.Contains("System.IO.InvalidDataException", File.ReadAllText(Path.Combine(work, "Intel", "DSA", "Logs", "Telemetry.log")));
                }
                await serve;
            }
            finally
            {
                // Closing in finally frees the port even when an assertion above fails.
                listener.Close();
            }
        }
    }
}

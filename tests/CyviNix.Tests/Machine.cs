/*
 * Builds an isolated machine for each test under a unique temp folder. It holds Mono registry key
 * files, saved Application events, and a copy of the built service whose config points at a
 * reporting server run in-process on a free loopback port. Start hands child processes environment
 * variables that route Mono's registry, the event reader, Program Files and the service record to
 * those folders, and it puts the sc and net stubs first on PATH. Tests seed state with Key, Event
 * and Setting, run the service, and then read results through Value, Log, Requests and Posted.
 * Dispose stops the server and deletes the whole tree.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;

namespace CyviNix.Tests
{
    /// <summary>
    /// A throw-away machine: Mono registry files, the add-in folder, saved Application events, a copy
    /// of the built service with its own config, and the reporting server stand-in on a free port.
    /// </summary>
    internal sealed class Machine : IDisposable
    {
        /// <summary>
        /// Serves both as the user hive folder name and as the ProfileList subkey, which ties the
        /// per-user keys to a profile path.
        /// </summary>
        public const string Sid = "S-1-5-21-1004336348-1177238915-682003330-1001";
        public const string UserKey = @"Users\" + Sid + @"\SOFTWARE\";
        public const string AddinKey = UserKey + @"Microsoft\Office\Outlook\Addins\PhishingReporter.Outlook.Addin";
        /// <summary>
        /// Every folder lies under Root, so the single recursive delete in Dispose removes all of
        /// them.
        /// </summary>
        public readonly string Root, Reg, Events, ProgramFiles, Install, Services;
        public readonly int Port;
        private readonly ReporterServer.Server _server;

        /// <summary>
        /// loadBehavior seeds the per-user add-in key. The default of 2 lets tests see whether the
        /// service changes it to 3.
        /// </summary>
        public Machine(int loadBehavior = 2)
        {
            Root = Path.Combine(Path.GetTempPath(), "cyvinix-" + Guid.NewGuid().ToString("N"));
            Reg = Path.Combine(Root, "reg");
            Events = Path.Combine(Root, "events");
            ProgramFiles = Path.Combine(Root, "pf");
            Install = Path.Combine(Root, "install");
            Services = Path.Combine(Root, "services");
            // Copies every file of the built service into Install, then places that copy's
            // PhishingReporter.dll at AddInDll, the file whose version the tests expect to be
            // reported.
            foreach (var file in Directory.GetFiles(Built("CyviNix/src")))
                Copy(file, Path.Combine(Install, Path.GetFileName(file)));
            Copy(Path.Combine(Install, "PhishingReporter.dll"), AddInDll);
            Directory.CreateDirectory(Events);

            // Mono lists the hive folder as it is on disk, and keeps the key names lower-cased.
            Directory.CreateDirectory(Path.Combine(Reg, "Users", Sid));
            // The default value of the OUTLOOK.EXE App Paths key points at this test assembly's
            // file on disk.
            Key(@"LocalMachine\SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\OUTLOOK.EXE", ("", "string", new Uri(typeof(Machine).Assembly.CodeBase).LocalPath));
            Key(@"LocalMachine\SOFTWARE\Microsoft\Office\16.0\Outlook", ("Bitness", "string", "x64"));
            Key(@"LocalMachine\SOFTWARE\Microsoft\Windows NT\CurrentVersion\ProfileList\" + Sid, ("ProfileImagePath", "string", @"C:\Users\alice"));
            // The int is stored as its decimal text, which is the same form Value later returns.
            Key(AddinKey, ("LoadBehavior", "int", loadBehavior.ToString()));
            var profile = UserKey + @"Microsoft\Office\16.0\Outlook\Profiles\Outlook\9375CFF0413111d3B88A00104B2A6676\";
            // A bytearray value is Base64 of UTF-16 text plus a trailing NUL, built by Utf16.
            Key(profile + "00000001", ("Email", "bytearray", Utf16("alice@example.com")));
            Key(profile + "00000002", ("Account Name", "bytearray", Utf16("Bob Smith <bob@example.com>")));
            Key(profile + "00000003", ("Email", "string", "Outlook Data File"));
            Key(profile + "00000004", ("Email", "string", "alice@example.com"), ("Service Name", "string", "MSEMS"));
            // Unlike Utf16, this path is encoded without a trailing NUL.
            Key(UserKey + @"Microsoft\Office\16.0\Outlook\Resiliency\DisabledItems", ("1A2B", "bytearray", Convert.ToBase64String(Encoding.Unicode.GetBytes(@"C:\Program Files (x86)\Ixvevan\PhishingReporter.dll"))));

            // The same port goes into both the server's prefix and the service's ApiUrl setting.
            Port = FreePort();
            _server = new ReporterServer.Server("http://127.0.0.1:" + Port + "/api", Path.Combine(Root, "data"));
            _server.Start();
            // Settings can be edited only after Install holds the copied config, because Setting
            // loads that file.
            Setting("ApiUrl", "http://127.0.0.1:" + Port + "/api");
            Setting("CompanyId", "c0ffee");
        }

        public string AddInDll => Path.Combine(ProgramFiles, "Phishing Reporter", "Phishing Reporter Outlook AddIn", "PhishingReporter.dll");
        public string LogFile => Path.Combine(Install, "logs", "CyviNix.log");

        /// <summary>
        /// Resolves a project's build output from the RepoRoot and Configuration metadata; for
        /// example, stubs/sc with Configuration Debug gives RepoRoot/stubs/sc/bin/Debug/net48. A
        /// missing attribute makes the dictionary lookup throw.
        /// </summary>
        public static string Built(string project)
        {
            var meta = typeof(Machine).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().ToDictionary(a => a.Key, a => a.Value);
            return Path.Combine(meta["RepoRoot"], project, "bin", meta["Configuration"], "net48");
        }

        public static int FreePort()
        {
            // Port 0 lets the OS choose a free loopback port, which is read back from the bound
            // endpoint and released on Stop.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static void Copy(string from, string to)
        {
            // Creates the target folder first; passing true overwrites any file already there.
            Directory.CreateDirectory(Path.GetDirectoryName(to));
            File.Copy(from, to, true);
        }

        /// <summary>
        /// The appended NUL adds two zero bytes, so "ab" becomes 61 00 62 00 00 00 before Base64.
        /// </summary>
        private static string Utf16(string value) => Convert.ToBase64String(Encoding.Unicode.GetBytes(value + "\0"));

        /// <summary>
        /// Writes a key's values.xml as Mono's registry keeps it (hive folder, then lower-cased names).
        /// </summary>
        public void Key(string path, params (string Name, string Type, string Value)[] values)
        {
            var dir = KeyDir(path);
            Directory.CreateDirectory(dir);
            // Saving replaces values.xml as a whole, so a second Key call on the same path drops
            // the values written earlier.
            new XElement("values", values.Select(v => new XElement("value", new XAttribute("name", v.Name), new XAttribute("type", v.Type), v.Value)))
                .Save(Path.Combine(dir, "values.xml"));
        }

        public string Value(string path, string name)
        {
            var file = Path.Combine(KeyDir(path), "values.xml");
            // Returns null when either the key file or the named value is missing, which lets
            // tests assert that nothing was written. Values come back as element text, so an int 3
            // reads as "3".
            return File.Exists(file) ? XDocument.Load(file).Root.Elements().FirstOrDefault(e => (string)e.Attribute("name") == name)?.Value : null;
        }

        private string KeyDir(string path)
        {
            // The text before the first backslash is the hive folder and keeps its case; for
            // example, LocalMachine\SOFTWARE\Microsoft maps to
            // Reg/LocalMachine/software/microsoft. A path with no backslash makes Substring throw.
            var hive = path.Substring(0, path.IndexOf('\\'));
            return Path.Combine(Reg, hive, path.Substring(hive.Length + 1).ToLowerInvariant().Replace('\\', '/'));
        }

        /// <summary>
        /// Saves one Application event as Windows exports it; returns its time, whole seconds, UTC.
        /// </summary>
        public static DateTime Event(string folder, string provider, int id, double hoursAgo, string text)
        {
            // Dropping the fraction matches the written SystemTime, whose fractional digits are
            // all zero, so 10:00:05.7 becomes 10:00:05 and callers can compare the returned value
            // directly.
            var time = DateTime.UtcNow.AddHours(-hoursAgo);
            time = new DateTime(time.Ticks - time.Ticks % TimeSpan.TicksPerSecond, DateTimeKind.Utc);
            XNamespace ns = "http://schemas.microsoft.com/win/2004/08/events/event";
            // Each event goes in its own randomly named file in the event schema namespace, with
            // an Events root holding one Event whose single Data element carries the text.
            new XElement(ns + "Events", new XElement(ns + "Event",
                new XElement(ns + "System", new XElement(ns + "Provider", new XAttribute("Name", provider)), new XElement(ns + "EventID", id),
                    new XElement(ns + "TimeCreated", new XAttribute("SystemTime", time.ToString("yyyy-MM-ddTHH:mm:ss.000000000Z"))),
                    new XElement(ns + "Channel", "Application"), new XElement(ns + "Computer", "PC01")),
                new XElement(ns + "EventData", new XElement(ns + "Data", text))))
                .Save(Path.Combine(folder, Guid.NewGuid().ToString("N") + ".xml"));
            return time;
        }

        /// <summary>
        /// The key must already exist in appSettings, or First throws, so only keys defined by the
        /// shipped config can be set.
        /// </summary>
        public void Setting(string key, string value)
        {
            var file = Path.Combine(Install, "CyviNix.exe.config");
            var config = XDocument.Load(file);
            config.Root.Element("appSettings").Elements().First(e => (string)e.Attribute("key") == key).SetAttributeValue("value", value);
            config.Save(file);
        }

        public ProcessStartInfo Start(string exe, string arguments, string workingDirectory)
        {
            // Runs the exe under mono. Arguments are appended verbatim, so callers must quote any
            // paths themselves.
            var start = new ProcessStartInfo("mono", "\"" + exe + "\" " + arguments)
            {
                UseShellExecute = false, WorkingDirectory = workingDirectory,
                RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true
            };
            // Makes Mono resolve Windows-style paths without regard to case or separator.
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            start.EnvironmentVariables["MONO_REGISTRY_PATH"] = Reg;
            start.EnvironmentVariables["EVENTLOG_DIR"] = Events;
            start.EnvironmentVariables["ProgramFiles(x86)"] = ProgramFiles;
            start.EnvironmentVariables["SERVICES_DIR"] = Services;
            // The stub folders come before the inherited PATH so that sc and net resolve to the
            // stubs. The colon is the Unix separator.
            start.EnvironmentVariables["PATH"] = Built("stubs/sc") + ":" + Built("stubs/net") + ":" + Environment.GetEnvironmentVariable("PATH");
            return start;
        }

        /// <summary>
        /// Runs mono CyviNix.exe (the Topshelf console host) until its startup pass has finished,
        /// then ends it; returns the log.
        /// </summary>
        public string RunStartupPass()
        {
            using (var process = Process.Start(Start(Path.Combine(Install, "CyviNix.exe"), "", Install)))
            {
                // Draining both streams asynchronously keeps the child from blocking on a full
                // pipe while the log is polled.
                process.OutputDataReceived += (s, e) => { };
                process.ErrorDataReceived += (s, e) => { };
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
                // Waits up to the default 60 seconds for the finish marker in the log, or for the
                // process to exit on its own.
                WaitFor(() => Log().Contains("POSTING DATA TO SERVER FINISHED") || process.HasExited);
                // Mono writes registry values set through Registry.SetValue to disk within 3 s.
                Thread.Sleep(4000);
                // The process is killed only if it still runs, and the wait for it to be reaped is
                // bounded at 10 seconds.
                if (!process.HasExited) process.Kill();
                process.WaitForExit(10000);
            }

            return Log();
        }

        public string Log()
        {
            if (!File.Exists(LogFile)) return string.Empty;
            // Sharing ReadWrite and Delete lets the log be read while the service still holds it
            // open for writing.
            using (var stream = new FileStream(LogFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                return new StreamReader(stream).ReadToEnd();
        }

        /// <summary>
        /// Polls every 100 ms. A condition that is already true returns at once, and false is
        /// returned only after the deadline has passed.
        /// </summary>
        public static bool WaitFor(Func<bool> condition, int seconds = 60)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.UtcNow > end) return false;
                Thread.Sleep(100);
            }

            return true;
        }

        /// <summary>
        /// Request bodies are the files named *_route.txt in the server's requests folder, sorted
        /// by file name. When there is no folder yet, the result is empty.
        /// </summary>
        public string[] Requests(string route) =>
            Directory.Exists(Path.Combine(_server.DataFolder, "requests"))
                ? Directory.GetFiles(Path.Combine(_server.DataFolder, "requests"), "*_" + route + ".txt").OrderBy(f => f).Select(File.ReadAllText).ToArray()
                : new string[0];

        /// <summary>
        /// Single throws unless exactly one diagnostic POST was recorded.
        /// </summary>
        public JObject Posted() => JObject.Parse(Requests("POST_diagnostic").Single());

        public string RequestLog() => File.ReadAllText(Path.Combine(_server.DataFolder, "requests.log"));

        public void Dispose()
        {
            // Delete errors are swallowed, so a file still held by a lingering process does not
            // fail the test.
            _server.Stop();
            try { Directory.Delete(Root, true); } catch { }
        }
    }
}

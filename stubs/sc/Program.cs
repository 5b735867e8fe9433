// Stand-in for Windows' sc.exe: "create" and "delete" keep a record of the service in SERVICES_DIR (default: <temp>/services).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace ServiceControl
{
    internal class Program
    {
        /// <summary>
        /// sc create NAME binPath= PATH displayName= TEXT start= auto|demand|disabled
        /// sc delete NAME
        /// Exit codes as sc gives them: 0, 1060 no such service, 1073 service exists, 87 bad parameter.
        /// </summary>
        private static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("Usage: sc create NAME binPath= PATH [displayName= TEXT] [start= TYPE] | sc delete NAME");
                return 87;
            }

            var folder = Environment.GetEnvironmentVariable("SERVICES_DIR") ?? Path.Combine(Path.GetTempPath(), "services");
            Directory.CreateDirectory(folder);
            var name = args[1];
            var record = Path.Combine(folder, name + ".service");

            using (Lock(record))
            switch (args[0].ToLowerInvariant())
            {
                case "create":
                    if (File.Exists(record))
                    {
                        Console.WriteLine("[SC] CreateService FAILED 1073: The specified service already exists.");
                        return 1073;
                    }

                    var options = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    for (var i = 2; i + 1 < args.Length; i += 2)
                    {
                        if (!args[i].EndsWith("=")) return Fail("Option " + args[i] + " must end with '='.");
                        options[args[i].TrimEnd('=')] = args[i + 1];
                    }

                    if (!options.ContainsKey("binPath")) return Fail("binPath= is required.");
                    File.WriteAllLines(record, new[]
                    {
                        "name=" + name,
                        "binPath=" + options["binPath"],
                        "displayName=" + (options.TryGetValue("displayName", out var display) ? display : name),
                        "start=" + (options.TryGetValue("start", out var start) ? start : "demand")
                    });
                    Console.WriteLine("[SC] CreateService SUCCESS");
                    return 0;
                case "delete":
                    if (!File.Exists(record))
                    {
                        Console.WriteLine("[SC] OpenService FAILED 1060: The specified service does not exist as an installed service.");
                        return 1060;
                    }

                    // A running service is only marked; net stop removes its record, as the
                    // service control manager does.
                    var lines = File.ReadAllLines(record);
                    var pid = lines.FirstOrDefault(l => l.StartsWith("pid="))?.Substring(4);
                    if (pid != null && Directory.Exists("/proc/" + pid)) File.AppendAllText(record, "deleted=true" + Environment.NewLine);
                    else File.Delete(record);
                    Console.WriteLine("[SC] DeleteService SUCCESS");
                    return 0;
                default:
                    return Fail("Unknown command " + args[0] + ".");
            }
        }

        /// <summary>
        /// sc and net change a record one at a time: the lock file is created exclusively.
        /// </summary>
        private static IDisposable Lock(string record)
        {
            for (var i = 0; ; i++)
            {
                try
                {
                    return new FileStream(record + ".lock", FileMode.CreateNew, FileAccess.Write, FileShare.None, 1, FileOptions.DeleteOnClose);
                }
                catch (IOException) when (i < 200)
                {
                    Thread.Sleep(50);
                }
            }
        }

        private static int Fail(string message)
        {
            Console.WriteLine("[SC] " + message);
            return 87;
        }
    }
}

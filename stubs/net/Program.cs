// Stand-in for Windows' net command: "net start NAME" runs the binPath that sc.exe recorded under Mono in the background, "net stop NAME" ends it.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

namespace NetCommand
{
    internal class Program
    {
        /// <summary>
        /// The record is SERVICES_DIR/NAME.service (default: &lt;temp&gt;/services), written by the sc
        /// stand-in; the running process id is kept in it. The service's console output goes to
        /// SERVICES_DIR/NAME.out. Exit code 0, or 2 as net gives on an error.
        /// </summary>
        private static int Main(string[] args)
        {
            if (args.Length < 2 || (args[0].ToLowerInvariant() != "start" && args[0].ToLowerInvariant() != "stop"))
            {
                Console.WriteLine("Usage: net start NAME | net stop NAME");
                return 1;
            }

            var folder = Environment.GetEnvironmentVariable("SERVICES_DIR") ?? Path.Combine(Path.GetTempPath(), "services");
            var name = args[1];
            var record = Path.Combine(folder, name + ".service");

            if (!File.Exists(record))
            {
                Console.WriteLine("The service name is invalid.");
                return 2;
            }

            using (Lock(record))
                return Run(args[0].ToLowerInvariant(), name, record, folder);
        }

        private static int Run(string command, string name, string record, string folder)
        {
            var lines = File.ReadAllLines(record).Where(l => !l.StartsWith("pid=")).ToList();
            var binPath = lines.First(l => l.StartsWith("binPath=")).Substring("binPath=".Length).Trim().Trim('"');
            var running = FindRunning(record, binPath);

            if (command == "start")
            {
                if (lines.Contains("deleted=true"))
                {
                    Console.WriteLine("The specified service has been marked for deletion.");
                    return 2;
                }

                if (running != null)
                {
                    Console.WriteLine("The requested service has already been started.");
                    return 2;
                }

                // bash, not sh: a service gets the whole environment, ProgramFiles(x86) included.
                var startInfo = new ProcessStartInfo("/bin/bash")
                {
                    Arguments = "-c 'mono \"$0\" >>\"$1\" 2>&1 </dev/null & echo $!' \"" + binPath + "\" \"" + Path.Combine(folder, name + ".out") + "\"",
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    WorkingDirectory = Path.GetDirectoryName(binPath)
                };
                var shell = Process.Start(startInfo);
                var pid = shell.StandardOutput.ReadLine();
                shell.WaitForExit();
                Thread.Sleep(500);
                if (!int.TryParse(pid, out var servicePid) || !CommandLine(servicePid).Contains(binPath))
                {
                    Console.WriteLine("The " + name + " service could not be started.");
                    return 2;
                }

                lines.Add("pid=" + servicePid);
                File.WriteAllLines(record, lines);
                Console.WriteLine("The " + name + " service was started successfully.");
                return 0;
            }

            if (running == null)
            {
                if (lines.Contains("deleted=true")) File.Delete(record);
                Console.WriteLine("The " + name + " service is not started.");
                return 2;
            }

            running.Kill();
            // Mono's WaitForExit does not wait on a process it did not start; a killed one has no command line.
            for (var i = 0; i < 100 && CommandLine(running.Id) != string.Empty; i++) Thread.Sleep(100);
            // sc delete may have marked the record meanwhile.
            lines = File.ReadAllLines(record).Where(l => !l.StartsWith("pid=")).ToList();
            if (lines.Contains("deleted=true")) File.Delete(record);
            else File.WriteAllLines(record, lines);
            Console.WriteLine("The " + name + " service was stopped successfully.");
            return 0;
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

        /// <summary>
        /// The recorded process, when it is still alive and still runs the recorded binPath.
        /// </summary>
        private static Process FindRunning(string record, string binPath)
        {
            var pidLine = File.ReadAllLines(record).FirstOrDefault(l => l.StartsWith("pid="));
            if (pidLine == null || !int.TryParse(pidLine.Substring(4), out var pid)) return null;
            return CommandLine(pid).Contains(binPath) ? Process.GetProcessById(pid) : null;
        }

        private static string CommandLine(int pid)
        {
            try
            {
                return File.ReadAllText("/proc/" + pid + "/cmdline").Replace('\0', ' ');
            }
            catch
            {
                return string.Empty;
            }
        }
    }
}

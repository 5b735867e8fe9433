// Stand-in for the .NET Framework's installutil.exe: runs an assembly's [RunInstaller(true)] installers with an install context, raising the Before/After events as the framework's Installer base class does.
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.IO;
using System.Linq;
using System.Reflection;

namespace InstallUtil
{
    internal class Program
    {
        /// <summary>
        /// installutil ASSEMBLY | installutil /u ASSEMBLY. Exit code 0, or 1 when an installer failed
        /// (an install is then rolled back).
        /// </summary>
        private static int Main(string[] args)
        {
            // Only one assembly, optionally after /u or /uninstall, is accepted; the real
            // installutil also takes several assemblies and /name=value options.
            var uninstall = args.Length == 2 && (args[0] == "/u" || args[0] == "/uninstall");
            if (args.Length != (uninstall ? 2 : 1))
            {
                Console.WriteLine("Usage: installutil [/u] ASSEMBLY");
                return 1;
            }

            var path = Path.GetFullPath(args.Last());
            var installers = Assembly.LoadFrom(path).GetTypes()
                .Where(t => t.IsSubclassOf(typeof(Installer)) && t.GetCustomAttributes(typeof(RunInstallerAttribute), false)
                    .Cast<RunInstallerAttribute>().Any(a => a.RunInstaller))
                .Select(t => (Installer)Activator.CreateInstance(t)).ToList();

            // Each installer is installed and committed separately, and a failure rolls back only
            // the failing one; the real installutil runs all installers as one transaction and
            // rolls back every installer.
            foreach (var installer in installers)
            {
                var state = new Hashtable();
                // Mono's InstallContext does not split "/name=value" arguments, so the parameter is
                // set directly.
                installer.Context = new InstallContext();
                installer.Context.Parameters["assemblypath"] = path;
                Console.WriteLine((uninstall ? "Uninstalling " : "Installing ") + installer.GetType().FullName);
                try
                {
                    if (uninstall)
                    {
                        Raise(installer, "OnBeforeUninstall", state);
                        Raise(installer, "OnAfterUninstall", state);
                        installer.Uninstall(state);
                        continue;
                    }

                    Raise(installer, "OnBeforeInstall", state);
                    installer.Install(state);
                    Raise(installer, "OnAfterInstall", state);
                    Raise(installer, "OnCommitting", state);
                    installer.Commit(state);
                    Raise(installer, "OnCommitted", state);
                }
                catch (Exception e)
                {
                    Console.WriteLine("Failed: " + (e.InnerException ?? e).Message);
                    if (uninstall) return 1;
                    Raise(installer, "OnBeforeRollback", state);
                    installer.Rollback(state);
                    Raise(installer, "OnAfterRollback", state);
                    return 1;
                }
            }

            Console.WriteLine(installers.Count + " installer(s) done.");
            return 0;
        }

        private static void Raise(Installer installer, string method, IDictionary state)
        {
            typeof(Installer).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(installer, new object[] { state });
        }
    }
}

/*
 * Registers, starts, stops and removes a Windows service around an Installer run by launching
 * sc.exe and net as hidden processes. Before install and before uninstall it runs net stop and
 * swallows any failure. After install it takes the install folder from the assemblyPath context
 * parameter and, if CyviNix.exe is there, creates an auto-start service for it and starts it.
 * After uninstall it runs sc delete, and Uninstall then empties the install folder. The AppName
 * constant is the only state these steps share.
 */
using CyviNix.Helper;
using System.Collections;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace CyviNix
{
    /// <summary>
    /// RunInstaller(true) lets installer tools such as InstallUtil find and run this class.
    /// </summary>
    [System.ComponentModel.RunInstaller(true)]
    public class AppInstaller : Installer
    {
        /// <summary>
        /// Service name passed to sc create, net start, net stop and sc delete, so all four act on
        /// the same service.
        /// </summary>
        private const string AppName = "CyviNix";

        private System.ComponentModel.IContainer components = null;

        public AppInstaller()
        {
            InitializeComponent();
        }

        /// <summary>
        /// On a first install no service exists yet, so net stop just exits nonzero, and that code
        /// is never read. The empty catch covers a failure to launch net at all. The base call sits
        /// in finally so setup goes on either way.
        /// </summary>
        protected override void OnBeforeInstall(IDictionary savedState)
        {
            try
            {
                StopService();
            }
            catch { }
            finally
            {
                base.OnBeforeInstall(savedState);
            }
        }

        protected override void OnAfterInstall(IDictionary savedState)
        {
            base.OnAfterInstall(savedState);
            // assemblyPath is the full path of the installed assembly, so C:\App\CyviNix.exe gives
            // the folder C:\App.
            string installDirectory = Path.GetDirectoryName(this.Context.Parameters["assemblyPath"]);
            if (!Directory.Exists(installDirectory)) return;
            string pathDaemon = Path.Combine(installDirectory, "CyviNix.exe");
            // The service is created only when the executable is present in that folder. Otherwise
            // the install ends without registering anything.
            if (File.Exists(pathDaemon)) Configure(AppName, "Phishing Reporter Diagnostic Service", pathDaemon);
        }

        /// <summary>
        /// Stops the service before its files are removed. Failures are ignored here just as they
        /// are before install.
        /// </summary>
        protected override void OnBeforeUninstall(IDictionary savedState)
        {
            try
            {
                StopService();
            }
            catch { }
            finally
            {
                base.OnBeforeUninstall(savedState);
            }

        }

        /// <summary>
        /// sc delete runs without being waited on. A failure to launch it is swallowed, so
        /// uninstall still completes.
        /// </summary>
        protected override void OnAfterUninstall(IDictionary savedState)
        {

            try
            {
                DeleteService();
            }
            catch { }
            finally
            {
                base.OnAfterUninstall(savedState);
            }
        }

        /// <summary>
        /// base.Uninstall calls OnBeforeUninstall and OnAfterUninstall, so the stop and delete
        /// commands are issued before the folder is emptied.
        /// </summary>
        public override void Uninstall(IDictionary savedState)
        {
            base.Uninstall(savedState);
            DeleteDirectory();
        }

        /// <summary>
        /// Removes the contents of the install folder but not the folder itself. Each entry is
        /// deleted separately, so one locked file does not keep the rest from going.
        /// GetDirectoryName can return null, which is why the check is there.
        /// </summary>
        private void DeleteDirectory()
        {
            try
            {
                var installDirectory = Path.GetDirectoryName(Context.Parameters["assemblyPath"]);
                if (installDirectory == null || !Directory.Exists(installDirectory)) return;
                foreach (var file in Directory.GetFiles(installDirectory))
                    SafeDeleteFile(file);
                foreach (var directory in Directory.GetDirectories(installDirectory))
                    SafeDeleteDirectory(directory);
            }
            catch { }
        }

        private static void SafeDeleteFile(string file)
        {
            try
            {
                File.Delete(file);
            }
            catch
            {

            }
        }

        private static void SafeDeleteDirectory(string directory)
        {
            try
            {
                Directory.Delete(directory, true);
            }
            catch
            {

            }
        }

        /// <summary>
        /// Builds a command line such as: Create CyviNix binPath= "..." displayName= "Phishing
        /// Reporter Diagnostic Service" start= "auto". It runs sc with it, then starts the service.
        /// </summary>
        private static void Configure(string name, string displayName, string binPath)
        {
            var argsConfigureService = new StringBuilder();
            argsConfigureService.AppendFormat("{0} {1} ", "Create", name);
            // For C:\App\CyviNix.exe this yields binPath= "\"C:\App\CyviNix.exe\"". sc then
            // stores a quoted path, which keeps paths with spaces whole. sc needs the space after
            // each "=".
            argsConfigureService.AppendFormat("binPath= \"\\\"{0}\\\"\"  ", binPath);
            argsConfigureService.AppendFormat("displayName= \"{0}\"  ", displayName);
            argsConfigureService.AppendFormat("start= \"{0}\"  ", "auto");
            using (var process = new Process())
            {
                process.StartInfo.FileName = "sc.exe";
                process.StartInfo.Arguments = argsConfigureService.ToString();
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                // net start below needs the service, so sc is waited on. Its exit code is not checked.
                process.Start();
                process.WaitForExit();
            }

            // net start is not waited on, so the installer goes on while the service starts.
            using (var process = new Process())
            {
                process.StartInfo.FileName = "net";
                process.StartInfo.Arguments = "start " + AppName;
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                process.Start();
            }
        }

        /// <summary>
        /// The wait lets the stop finish before base install or uninstall runs.
        /// </summary>
        private static void StopService()
        {
            using (var process = new Process())
            {
                process.StartInfo.FileName = "net";
                process.StartInfo.Arguments = "stop " + AppName;
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                process.Start();
                process.WaitForExit();
            }
        }

        /// <summary>
        /// Not waited on. Disposing the Process object does not end the sc process.
        /// </summary>
        private static void DeleteService()
        {
            using (var process = new Process())
            {
                process.StartInfo.FileName = "sc.exe";
                process.StartInfo.Arguments = "delete " + AppName;
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                process.Start();
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // components is the container set up in InitializeComponent.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }

        #endregion
    }
}

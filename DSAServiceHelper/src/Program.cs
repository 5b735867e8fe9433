/*
 * Runs a one-shot helper executable whose first argument picks one action: run an install,
 * possibly after restarting itself elevated, launch the tray and web page at startup, open a
 * folder or an external executable, or send one command to the tray over a named pipe. Main first
 * restricts DLL search, then sets up the shared Global logging and telemetry objects, then
 * dispatches on args[0] and turns the outcome into the process exit code. The install path calls
 * GetInstallDetail to fetch data from the service and RestartAsAdmin to get elevation. Exit
 * disposes logging and must be the last step on every path after logging is set up.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security.Principal;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Text;
using Intel.DSA.CommonCore;
using Intel.DSA.CommonCore.Controllers;
using Intel.DSA.CommonCore.Controllers.Computer;
using Intel.DSA.CommonCore.Helpers;
using Intel.DSA.CommonCore.Interfaces;
using Intel.DSA.CommonCore.Models.Telemetry;
using Intel.DSA.CommonCore.Controllers.Telemetry;
using Intel.DSA.CommonCore.WcfModels;
using System.Runtime.Versioning;
using System.Linq;

namespace DSAServiceHelper
{
    /// <summary>
    /// The Windows-only attribute matches the calls to WindowsIdentity, UAC elevation and explorer
    /// that the commands below depend on.
    /// </summary>
    [SupportedOSPlatform("windows")]
    class Program
    {
        // Control var
        private const string SERVICE_HELPER_LOG = "ServiceHelper.log";
        private const string ADMIN_SERVICE_HELPER_LOG = "ServiceHelperAdmin.log";

        /// <summary>
        /// Returns -1 for failure or an unknown command. Otherwise it returns 0 or a value derived
        /// from a process id, depending on the command.
        /// </summary>
        [STAThread]
        static int Main(string[] args)
        {
            // This runs before anything else so later DLL loads do not search PATH. A non-null
            // result holds the failure, which is why the method returns at once.
            var dirSetResult = Intel.DSA.CommonCore.Helpers.InstallationHelpers.SetDefaultDllDirectoriesToNonPathSearch();
            if (dirSetResult != null)
            {
                try
                {
                    // Logging has not been set up yet at this point, so only this helper is tried,
                    // and any error it throws is swallowed.
                    Intel.DSA.CommonCore.Helpers.CrossSolutionCommon.SafeLogError("Win32 exception", dirSetResult, typeof(Program));
                }
                catch
                {
                    // do nothing
                }
                // Returns directly instead of calling Exit, because Global.Logging has not been
                // created yet.
                return -1;
            }

            // Registered after the DLL-directory step, so faults that escape the try/catch below
            // still reach the log and telemetry.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            // Stays -1 unless a command case succeeds and sets it, so every failure path that only
            // logs still reports failure.
            var exitcode = -1;
            try
            {
                // Because of this guard, args[0] and the argument join below always have at least
                // one element.
                if (args.Length == 0)
                    return exitcode;

                bool runAsAdmin;
                // If the identity check throws, the helper quits with -1 before any logging
                // exists, since the log file name depends on the result.
                try
                {
                    runAsAdmin = IsProcessRunningAsAdmin();
                }
                catch
                {
                    return exitcode;
                }

                // Global.Logging is shared state used by every method here and by Install. The
                // code below may replace it with NoLogging, so it is never left null before Exit.
                Global.Logging = new LoggingController();
                // Production builds send nothing to network logging, and every other build logs
                // there normally.
                Global.NetworkLogging = Common.IsProdBuild() ? new NoLogging() : new LoggingController();
                ISettingsRead settingReader = new SettingsReadController();

                var localLogDirectory = settingReader.GetDsaLocalLogDirectory();

                try
                {
                    // The log directory comes from settings, and the admin flag picks the file
                    // name. A logger that reports itself inactive is swapped for NoLogging, so
                    // later Trace calls never need null checks.
                    Global.Logging.Initialize(localLogDirectory,
                        runAsAdmin ? ADMIN_SERVICE_HELPER_LOG : SERVICE_HELPER_LOG, true, true);

                    // if logging didn't initialize correctly, use no logging
                    if (!Global.Logging.IsActive)
                    {
                        Global.Logging = new NoLogging();
                    }
                }
                catch
                {
                    // something went wrong during initialization
                    Global.Logging = new NoLogging();
                }

                // The version must be set before the telemetry controller below, which is given
                // the version string.
                Common.DsaVersion = Assembly.GetExecutingAssembly().GetName().Version;
                Common.DsaVersionString = Common.DsaVersion.ToString();

                Global.Telemetry = new TelemetryController(new DcaTelemetry()
                                            , Common.DsaVersionString);

                string serviceExePath = null;
                string serviceExeVersion = null;
                // Failing to resolve the path or version is not fatal. The variables stay null and
                // the startup log line prints placeholders instead.
                try
                {
                    var assembly = Assembly.GetExecutingAssembly();
                    serviceExePath = new Uri(assembly.CodeBase).LocalPath;
                    serviceExeVersion = assembly.GetName().Version.ToString();
                }
                catch { }

                // Joins the arguments with a space after each, then trims the last one. For
                // example, ["install","42"] becomes "install 42 " and then "install 42".
                var arguments = args
                    .Aggregate(new StringBuilder(),
                               (sb, arg) => sb.AppendFormat("{0} ", arg),
                               sb => sb.Remove(sb.Length - 1, 1).ToString());

                Global.Logging.TraceInformation($"Started {serviceExePath ?? "(EXE not resolved)"} (version {serviceExeVersion ?? "(version not resolved)"}) with arguments: {arguments}", typeof(Program));

                // Most things aren't going to work if we dont have proper dot net
                if (!Common.IsDotNet8Installed() && args[0] != "installstartup")
                    return Exit(exitcode);

                // Declared outside the switch so each tray case's finally block can still reach
                // the factory after its using block ends or throws.
                ChannelFactory<DSATrayCommunicationServiceProxy.ITray> trayCmd = null;

                // Only "installstartup" gets this far without .NET 8 installed. Every other
                // command has already returned -1 through Exit.
                switch (args[0])
                {
                    case "install":
                        try
                        {
                            Global.Logging.TraceInformation($"Install: Process id is {Process.GetCurrentProcess().Id}", typeof(Program));
                        }
                        catch { }

                        // Install needs exactly two arguments, the command and a numeric update
                        // id. Any other count is only logged, and the exit code stays -1.
                        if (args.Length == 2)
                        {
                            try
                            {
                                // A non-numeric id is logged as a parse error, and nothing is
                                // installed.
                                if (int.TryParse(args[1], out int updateId))
                                {
                                    // An elevated process installs in place. Otherwise it tries to
                                    // relaunch itself elevated with the same two arguments.
                                    if (runAsAdmin)
                                    {
                                        Global.Logging.TraceInformation("Install: running as admin", typeof(Program));
                                        Install install = new Install(Global.Logging, Global.Telemetry);
                                        exitcode = install.Start(updateId, GetInstallDetail(updateId));
                                        Global.Logging.TraceInformation($"Install: Already elevated. Installer process id is {exitcode}", typeof(Program));
                                        // Encodes where the install ran. The value from
                                        // install.Start is multiplied by 10 and 1 is added when it
                                        // ran in this process. For example, 4321 becomes 43211.
                                        exitcode = (exitcode * 10) + 1;
                                    }
                                    else
                                    {
                                        Global.Logging.TraceInformation("Install: not running as admin", typeof(Program));
                                        // Returns null when no new process object was obtained. It
                                        // throws when elevation is refused or the child is
                                        // unusable, and the catch below turns that into -1.
                                        int? newProcessId = RestartAsAdmin(args[0] + " " + args[1]);
                                        if (newProcessId != null)
                                        {
                                            exitcode = newProcessId.Value;
                                            Global.Logging.TraceInformation($"Install: Restarted as administrator. New process id is {exitcode}", typeof(Program));
                                            // An elevated child is reported as its id times 10
                                            // with a final digit of 0. For example, 4321 becomes
                                            // 43210, so the caller can tell this apart from the
                                            // in-process case.
                                            exitcode *= 10;
                                        }
                                        else
                                        {
                                            // This fallback installs without elevation in the
                                            // current process and uses the same times-10-plus-1
                                            // encoding as the admin branch.
                                            Global.Logging.TraceWarning("Install: Elevation attempt returned null. Using initial process", typeof(Program));
                                            Install install = new Install(Global.Logging, Global.Telemetry);
                                            exitcode = install.Start(updateId, GetInstallDetail(updateId));
                                            Global.Logging.TraceInformation($"Installer process id is {exitcode}", typeof(Program));
                                            exitcode = (exitcode * 10) + 1;
                                        }
                                    }
                                }
                                else
                                {
                                    Global.Logging.TraceError("Install: Failed to parse " + args[1], typeof(Program));
                                }
                            }
                            catch (Exception e)
                            {
                                // The process id is added to the error text only if it can be
                                // read. A failure there is logged separately so the main error is
                                // still written.
                                string curPid = "";
                                try
                                {
                                    curPid = $" ({Process.GetCurrentProcess().Id})";
                                }
                                catch (Exception err)
                                {
                                    Global.Logging.TraceError($"Failed to acquire process id:", err, typeof(Program));
                                }
                                Global.Logging.TraceError("Install: Failed for " + args[1] + curPid + ":", e, typeof(Program));
                                // Resets the code so a partial result set before the exception is
                                // not reported as success.
                                exitcode = -1;
                            }
                        }
                        else
                        {
                            Global.Logging.TraceWarning("Invalid command", typeof(Program));
                        }
                        break;

                    case "installstartup":

                        try
                        {
                            // The tray is started from a fixed folder under Program Files. A
                            // missing file throws, is caught below, and leaves the exit code at
                            // -1.
                            string dsaTrayPath = Path.Combine(CommonConstants.ProgramFilesDir,
                                @"Intel\Driver and Support Assistant\x86", "DSATray.exe");
                            Process.Start(dsaTrayPath);

                            // The tray is launched even without .NET 8, but the web page is opened
                            // only when it is installed.
                            if (Common.IsDotNet8Installed())
                            {
                                // Passing the URL to explorer with shell execute opens it through
                                // the system's handler for that URL.
                                var startInfo = new ProcessStartInfo()
                                {
                                    FileName = "explorer",
                                    Arguments = GetDsaUrl(),
                                    UseShellExecute = true,
                                };

                                Process.Start(startInfo);
                            }

                            exitcode = 0;
                        }
                        catch (Exception e)
                        {
                            Global.Logging.TraceError("InstallStartup: Failed", e, typeof(Program));
                        }
                        break;

                    case "stoptray":
                        try
                        {
                            // Every tray command builds the same named-pipe endpoint from the tray
                            // contract. The tray process must be listening at this address for the
                            // call to succeed.
                            ServiceEndpoint sep = new ServiceEndpoint(
                            ContractDescription.GetContract(typeof(DSATrayCommunicationServiceProxy.ITray)),
                            new NetNamedPipeBinding(),
                            new EndpointAddress("net.pipe://localhost/dsatray/tray"));
                            // Disposing the factory at the end of the using block closes it. The
                            // finally block then handles the case where closing was skipped or the
                            // factory faulted.
                            using (trayCmd = new ChannelFactory<DSATrayCommunicationServiceProxy.ITray>(sep))
                            {
                                DSATrayCommunicationServiceProxy.ITray trayProxy = trayCmd.CreateChannel();
                                trayProxy.Stop();
                            }
                            exitcode = 0;
                        }
                        catch (Exception e)
                        {
                            // WCF communication failures, including no listener on the pipe, count
                            // as success here. Any other exception is logged and the code stays
                            // -1.
                            if (e is CommunicationException)
                            {
                                // ignore
                                exitcode = 0;
                            }
                            else
                            {
                                Global.Logging.TraceError("Failed to stop tray", e, typeof(Program));
                            }
                        }
                        finally
                        {
                            // The factory is closed only when not faulted, and aborted if it is
                            // still not closed afterwards. This leaves the factory in a final
                            // state whether the call worked, failed or faulted.
                            if (trayCmd != null)
                            {
                                if (trayCmd.State != CommunicationState.Faulted) trayCmd.Close();
                                if (trayCmd.State != CommunicationState.Closed) trayCmd.Abort();
                            }
                        }
                        break;

                    case "openicip":
                        try
                        {
                            var proc = new Process();
                            // The executable path comes from DcaHelper. Shell execute launches it
                            // as a separate process that this helper does not wait for.
                            proc.StartInfo.FileName = DcaHelper.DcaExecutablePath();
                            proc.StartInfo.UseShellExecute = true;
                            proc.Start();

                            // On success, the exit code is the launched process's id rather than
                            // 0.
                            exitcode = proc.Id;
                        }
                        catch (Exception e)
                        {
                            Global.Logging.TraceError("OpenIcip: Failed", e, typeof(Program));
                        }
                        break;

                    case "openfolder":
                        try
                        {
                            // A missing second argument throws IndexOutOfRangeException, and a
                            // path that does not exist throws here. Both are logged, and the exit
                            // code stays -1.
                            if (!Directory.Exists(args[1])) throw new Exception("Invalid directory specified");

                            var proc = new Process();
                            proc.StartInfo.FileName = "explorer";
                            proc.StartInfo.Arguments = args[1];
                            proc.StartInfo.UseShellExecute = true;
                            proc.Start();

                            exitcode = 0;
                        }
                        catch (Exception e)
                        {
                            Global.Logging.TraceError("OpenFolder: Failed", e, typeof(Program));
                        }
                        break;

                    case "openfolderdialog":
                        try
                        {
                            ServiceEndpoint sep = new ServiceEndpoint(
                            ContractDescription.GetContract(typeof(DSATrayCommunicationServiceProxy.ITray)),
                            new NetNamedPipeBinding(),
                            new EndpointAddress("net.pipe://localhost/dsatray/tray"));
                            using (trayCmd = new ChannelFactory<DSATrayCommunicationServiceProxy.ITray>(sep))
                            {
                                DSATrayCommunicationServiceProxy.ITray trayProxy = trayCmd.CreateChannel();
                                trayProxy.OpenFolderDialog();
                            }
                            exitcode = 0;
                        }
                        catch (Exception e)
                        {
                            // If the tray could not be asked, the service at its own pipe is told
                            // "dialog_not_opened" with a null path, so it still gets a result. A
                            // failure while telling it is only logged.
                            Global.Logging.TraceError("OpenFolderDialog failed", e, typeof(Program));

                            // tell service that opening the folder dialog failed
                            try
                            {
                                NetNamedPipeBinding binding = new NetNamedPipeBinding();
                                EndpointAddress epa = new EndpointAddress("net.pipe://localhost/dsa/dsa");
                                using (DSACommunicationServiceProxy.DsaClient client = new DSACommunicationServiceProxy.DsaClient(binding, epa))
                                {
                                    client.OpenFolderDialogResult(DSACommunicationServiceProxy.SelectFolderResult.dialog_not_opened,
                                                                        null);
                                }
                            }
                            catch(Exception e2)
                            {
                                Global.Logging.TraceError("Failed to tell service that OpenFolderDialog failed", e2, typeof(Program));
                            }
                        }
                        finally
                        {
                            if (trayCmd != null)
                            {
                                if (trayCmd.State != CommunicationState.Faulted) trayCmd.Close();
                                if (trayCmd.State != CommunicationState.Closed) trayCmd.Abort();
                            }
                        }
                        break;

                    case "restarttraylogging":
                        try
                        {
                            ServiceEndpoint sep = new ServiceEndpoint(
                            ContractDescription.GetContract(typeof(DSATrayCommunicationServiceProxy.ITray)),
                            new NetNamedPipeBinding(),
                            new EndpointAddress("net.pipe://localhost/dsatray/tray"));
                            using (trayCmd = new ChannelFactory<DSATrayCommunicationServiceProxy.ITray>(sep))
                            {
                                DSATrayCommunicationServiceProxy.ITray trayProxy = trayCmd.CreateChannel();
                                trayProxy.RestartLogging();
                            }
                            exitcode = 0;
                        }
                        catch (Exception e)
                        {
                            Global.Logging.TraceError("RestartLogging failed", e, typeof(Program));
                        }
                        finally
                        {
                            if (trayCmd != null)
                            {
                                if (trayCmd.State != CommunicationState.Faulted) trayCmd.Close();
                                if (trayCmd.State != CommunicationState.Closed) trayCmd.Abort();
                            }
                        }
                        break;

                    case "updatetraylanguage":
                        try
                        {
                            ServiceEndpoint sep = new ServiceEndpoint(
                            ContractDescription.GetContract(typeof(DSATrayCommunicationServiceProxy.ITray)),
                            new NetNamedPipeBinding(),
                            new EndpointAddress("net.pipe://localhost/dsatray/tray"));
                            // The tray's reply becomes the exit code, so a failed call returns -1,
                            // but a reached tray returns whatever status it sends back.
                            int returnStatus = 0;
                            using (trayCmd = new ChannelFactory<DSATrayCommunicationServiceProxy.ITray>(sep))
                            {
                                DSATrayCommunicationServiceProxy.ITray trayProxy = trayCmd.CreateChannel();

                                // This is a blocking call, takes 2-3 seconds
                                returnStatus = trayProxy.UpdateLanguage();
                            }
                            exitcode = returnStatus;
                        }
                        catch (Exception e)
                        {
                            Global.Logging.TraceError("UpdateLanguage failed", e, typeof(Program));
                        }
                        finally
                        {
                            if (trayCmd != null)
                            {
                                if (trayCmd.State != CommunicationState.Faulted) trayCmd.Close();
                                if (trayCmd.State != CommunicationState.Closed) trayCmd.Abort();
                            }
                        }
                        break;

                    // Unknown commands are only logged, and the exit code stays -1.
                    default:
                        Global.Logging.TraceWarning("Invalid command " + args[0], typeof(Program));
                        break;
                }
                Global.Logging.TraceInformation($"Exiting with exit code {exitcode}", typeof(Program));
            }
            catch (FileNotFoundException fnfe)
            {
                // Global.Telemetry may still be null if the fault came before it was created. This
                // inner try keeps that, or any logging failure, from escaping Main.
                try
                {
                    Intel.DSA.CommonCore.Helpers.CrossSolutionCommon.SafeLogError("Unhandled FileNotFoundException, file: " + fnfe.FileName, fnfe, typeof(Program));
                    Global.Telemetry.RecordException(new ServiceHelperFileNotFoundException("File: " + fnfe.FileName), typeof(Program));
                }
                catch
                {
                    // do nothing
                }
            }
            catch (Exception e)
            {
                // Same handling as above for all other exceptions, except the original exception
                // object goes to telemetry.
                try
                {
                    Intel.DSA.CommonCore.Helpers.CrossSolutionCommon.SafeLogError("Unhandled exception", e, typeof(Program));
                    Global.Telemetry.RecordException(e, typeof(Program));
                }
                catch
                {
                    // do nothing
                }
            }

            // Every path that reaches here has set up logging, so Exit disposes it before
            // returning the code.
            return Exit(exitcode);
        }

        /// <summary>
        /// Asks the service over its named pipe for the details of one update id and copies the
        /// reply field by field into the local InstallDetail type. It returns null if the call
        /// throws or the service replies with null, and Install.Start then receives that null.
        /// </summary>
        private static InstallDetail GetInstallDetail(int updateId)
        {
            try
            {
                NetNamedPipeBinding binding = new NetNamedPipeBinding();
                EndpointAddress epa = new EndpointAddress("net.pipe://localhost/dsa/dsa");

                DSACommunicationServiceProxy.InstallDetail serviceDetail;

                using (DSACommunicationServiceProxy.DsaClient client = new DSACommunicationServiceProxy.DsaClient(binding, epa))
                {
                    serviceDetail = client.GetInstallDetail(updateId);
                }

                if (serviceDetail != null)
                {
                    return new InstallDetail()
                    {
                        FileHash = serviceDetail.FileHash,
                        FileHashSha1 = serviceDetail.FileHashSha1,
                        FileName = serviceDetail.FileName,
                        FileSize = serviceDetail.FileSize,
                        FileUrl = serviceDetail.FileUrl,
                        FirstHardwareId = serviceDetail.FirstHardwareId,
                        FromIntegrationBridge = serviceDetail.FromIntegrationBridge,
                        InstallOptions = serviceDetail.InstallOptions,
                    };
                }
            }
            catch (Exception e)
            {
                Global.Logging.TraceError(e, typeof(Program));
            }

            return null;
        }

        /// <summary>
        /// True only when the current Windows identity is in the built-in Administrators role.
        /// </summary>
        private static bool IsProcessRunningAsAdmin()
        {
            var identity = WindowsIdentity.GetCurrent();
            var principal = new WindowsPrincipal(identity);
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }

        /// <summary>
        /// Relaunches this executable with the given arguments through the UAC "runas" verb and
        /// returns the new process id. It returns null when the shell gives back no process object,
        /// and throws when elevation fails or the child is unusable.
        /// </summary>
        private static int? RestartAsAdmin(string cmdLine)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo();
            // Shell execute is required for the Verb to take effect, and the working directory is
            // carried over to the elevated child.
            startInfo.UseShellExecute = true;
            startInfo.WorkingDirectory = Environment.CurrentDirectory;
            // Changing the assembly's extension to .exe points the launch at the executable file
            // beside the running assembly.
            startInfo.FileName = Path.ChangeExtension(Assembly.GetExecutingAssembly().Location, ".exe");
            startInfo.Arguments = cmdLine;
            startInfo.Verb = "runas";
            Process newProcess;
            try
            {
                // The caller only encodes the returned id into its exit code and then exits. It
                // does not wait for this child.
                newProcess = Process.Start(startInfo);   //this process, that called RestartAsAdmin, shall exit soon after this
            }
            catch (Win32Exception ex)
            {
                // A refused prompt is logged as a user decision, but the exception is still
                // rethrown so Main's install catch reports -1.
                if (ex.NativeErrorCode == 1223)  // The operation was canceled by the user. (ERROR_CANCELLED)
                {
                    Global.Logging.TraceInformation("User refused elevation request.", typeof(Program));
                }

                throw;
            }
            // With no process object, every running process whose name starts with DSA,
            // case-insensitive, is logged to help diagnose. The method then returns null so the
            // caller installs in place.
            if (newProcess == null)
            {
                Process[] processlist = Process.GetProcesses();

                foreach (Process process in processlist)
                {
                    if (process.ProcessName.ToUpperInvariant().StartsWith("DSA"))
                       Global.Logging.TraceInformation($"{process.Id} {process.ProcessName}", typeof(Program));
                }
                Global.Logging.TraceWarning($"Failed to restart process ({startInfo.WorkingDirectory}, {startInfo.FileName}, {startInfo.Arguments})", typeof(Program));
            }
            else if (newProcess.HasExited)
            {

                throw new Exception($"Failed to restart process ({startInfo.FileName}, {startInfo.Arguments}): Already exited");

            }
            else if (newProcess.Id < 0 || newProcess.Id > 1000000000)
            {
                // An id outside the range zero to 1000000000 is rejected before the caller
                // multiplies it into the exit code.
                throw new Exception($"Failed to restart process ({startInfo.FileName}, {startInfo.Arguments}): Invalid process id {newProcess.Id}");
            }
            // Reached only with a live process or a null one, so the null-conditional returns null
            // exactly in the no-process case.
            return newProcess?.Id;
        }

        /// <summary>
        /// Disposes the shared logger and sets it to null, so no logging may happen after this
        /// call. The exit code is passed through unchanged.
        /// </summary>
        private static int Exit(int exitcode)
        {
            Global.Logging?.Dispose();
            Global.Logging = null;
            return exitcode;
        }

        /// <summary>
        /// Production builds open the release URL from resources, and other builds open the beta
        /// URL.
        /// </summary>
        private static string GetDsaUrl()
        {
            return Common.IsProdBuild() ? Intel.DSA.CommonCore.Resources.Resources.DsaUrl : Intel.DSA.CommonCore.Resources.Resources.DsaBetaUrl;
        }

        /// <summary>
        /// Mirrors Main's two catch blocks for exceptions that escape it. Thrown objects that are
        /// not Exception instances are ignored. Every reporting step is wrapped, so a missing
        /// logger or telemetry object cannot throw again from inside this handler.
        /// </summary>
        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs args)
        {
            if (!(args.ExceptionObject is Exception exception))
                return;
            if (exception is FileNotFoundException fnfe)
            {
                try
                {
                    Intel.DSA.CommonCore.Helpers.CrossSolutionCommon.SafeLogError("Unhandled FileNotFoundException, file: " + fnfe.FileName, fnfe, typeof(Program));
                    Global.Telemetry.RecordException(new ServiceHelperFileNotFoundException("File: " + fnfe.FileName), typeof(Program));
                }
                catch
                {
                    // do nothing
                }
            }
            else
            {
                try
                {
                    Intel.DSA.CommonCore.Helpers.CrossSolutionCommon.SafeLogError("Unhandled exception", exception, typeof(Program));
                    Global.Telemetry.RecordException(exception, typeof(Program), false, "CurrentDomain_UnhandledException");
                }
                catch
                {
                    // do nothing
                }
            }
        }
    }
}

/*
 * Gathers the Outlook add-in's diagnostic state into an AddInInformation. The add-in's version
 * comes from its DLL under Program Files, and its load behaviour and Outlook's bitness come from
 * HKLM. Outlook's version comes from its registered or running executable, the last startup and
 * boot times from the event log, and the disabled-item data from its own operation. Most probes
 * catch their own failures and return an empty string, so a missing key or file leaves that field
 * blank instead of stopping the whole report. GetOutlookVersion must run before
 * GetOutlookArchitecture, which builds its registry key from that result.
 */
using CyviNix.Extensions;
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.Win32;

namespace CyviNix.SystemInformation
{
    public class AddInInformationOperation
    {
        public static AddInInformation GetInformation()
        {
            var result = new AddInInformation
            {
                AddInVersion = GetAddInVersion(),
                AddInDevelopmentVersion = ConfigurationManager.AppSettings["AddInDevelopmentVersion"],
                HklmLoadBehaviorValue = GetHklmLoadBehavior(),
                OutlookVersion = GetOutlookVersion(),
                IsOutlookRunning = IsOutlookRunning()
            };

            // Installation is inferred from a readable DLL version; an empty version (no folder or
            // no DLL) leaves the constructor's default of false.
            if (!string.IsNullOrEmpty(result.AddInVersion))
            {
                result.IsAddInInstalled = true;
            }

            result.OutlookArchitecture = GetOutlookArchitecture(result.OutlookVersion);
            var startupTimes = AddInTimeInformationOperation.GetOutlookStartupTimeAndAddInBootTime();
            result.OutlookLastStartupTime = startupTimes.Item1;
            result.BootTime = startupTimes.Item2;

            var addInDisabledInformation = AddInDisabledInformationOperation.GetInformation();

            // On null, the empty AddInDisabledInformation created by the constructor is kept, so
            // the field stays non-null.
            if (addInDisabledInformation != null)
            {
                result.AddInDisabledInformation = addInDisabledInformation;
            }

            return result;
        }

        public static string GetAddInPath()
        {
            // On a 64-bit OS the add-in folder is under the x86 Program Files folder; a missing
            // environment variable yields an empty path.
            var programFilesPath = Environment.Is64BitOperatingSystem
                ? Environment.GetEnvironmentVariable("ProgramFiles(x86)")
                : Environment.GetEnvironmentVariable("ProgramFiles");

            if (programFilesPath == null)
            {
                return string.Empty;
            }

            var addInPath = Path.Combine(programFilesPath, @"Phishing Reporter\Phishing Reporter Outlook AddIn");
            return Directory.Exists(addInPath) ? addInPath : string.Empty;
        }

        public static string GetOutlookVersion()
        {
            try
            {
                Logger.Instance.LogDebug(
                    "Checking Registry Outlook 32Bit Path: HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\App Paths\\OUTLOOK.EXE");
                // The empty value name reads the key's default value. Registry.GetValue returns
                // null when the key is absent and the supplied empty string when the value is
                // absent, so both cases fall through to the next lookup.
                var outlookPath =
                    Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\OUTLOOK.EXE", "", @"")
                        ?.ToString();
                Logger.Instance.LogDebug("Registry Outlook 32Bit Path: " + outlookPath);

                if (string.IsNullOrEmpty(outlookPath))
                {
                    Logger.Instance.LogDebug(
                        "Checking Registry Outlook 64Bit Path: HKEY_LOCAL_MACHINE\\SOFTWARE\\WOW6432Node\\Microsoft\\Windows\\CurrentVersion\\App Paths\\OUTLOOK.EXE");
                    outlookPath =
                        Registry
                            .GetValue(
                                @"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\App Paths\OUTLOOK.EXE",
                                "", @"")?.ToString();
                    Logger.Instance.LogDebug("Registry Outlook 64Bit Path: " + outlookPath);
                }

                // When neither registry entry points at an existing file, the path of the first
                // running OUTLOOK process is used instead. With no process or no readable path,
                // the method returns empty.
                if (string.IsNullOrEmpty(outlookPath) || !File.Exists(outlookPath))
                {
                    try
                    {
                        Logger.Instance.LogDebug("Retrieving version info from running process OUTLOOK.EXE.");
                        var processes = Process.GetProcessesByName("OUTLOOK");

                        if (processes == null || processes.Length == 0)
                        {
                            Logger.Instance.LogDebug("Can not find running process OUTLOOK.EXE. Returning empty.");
                            return string.Empty;
                        }

                        outlookPath = processes.First().GetMainModuleFileName(1024);

                        if (string.IsNullOrEmpty(outlookPath))
                        {
                            Logger.Instance.LogDebug(
                                "Can not retrieve path from running process OUTLOOK.EXE. Returning empty.");
                            return string.Empty;
                        }

                        Logger.Instance.LogDebug("Retrieved path from running process OUTLOOK.EXE. Path: " +
                                                 outlookPath);
                    }
                    catch (Exception e)
                    {
                        Logger.Instance.LogDebug("Error while retrieving version info from running process OUTLOOK.EXE : " + e.ToString());
                        return string.Empty;
                    }
                }

                // FileVersion is read from the file's version resource; any exception here or
                // above lands in the outer catch, which returns empty.
                var outlookVersion = FileVersionInfo.GetVersionInfo(outlookPath).FileVersion;
                Logger.Instance.LogDebug("Outlook Version: " + outlookVersion);
                return outlookVersion;
            }
            catch
            {
                // ignored
            }

            return string.Empty;
        }

        private static bool IsOutlookRunning()
        {
            // Any local process named OUTLOOK counts, whatever its session or user.
            var outlookProcesses = Process.GetProcessesByName("OUTLOOK");
            return outlookProcesses.Length != 0;
        }

        private static string GetAddInVersion()
        {
            var addInPath = GetAddInPath();

            // Directory.Exists on the empty string returned by GetAddInPath is false, so a missing
            // folder returns empty here.
            if (!Directory.Exists(addInPath))
            {
                return string.Empty;
            }

            var dllPath = Path.Combine(addInPath, Constants.AddInAssemblyName);
            return File.Exists(dllPath) ? GetAssemblyVersion(dllPath) : string.Empty;
        }

        private static string GetAssemblyVersion(string path)
        {
            var version = FileVersionInfo.GetVersionInfo(path);
            return $"{version.FileMajorPart}.{version.FileMinorPart}.{version.FileBuildPart}.{version.FilePrivatePart}";
        }

        private static string GetHklmLoadBehavior()
        {
            try
            {
                // A missing key makes Registry.GetValue return null, so ToString throws and the
                // catch returns empty; a missing LoadBehavior value returns the empty default.
                return Environment.Is64BitOperatingSystem
                    ? Registry
                        .GetValue(
                            @"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\Microsoft\Office\Outlook\Addins\PhishingReporter.Outlook.Addin",
                            "LoadBehavior", string.Empty).ToString()
                    : Registry
                        .GetValue(
                            @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Office\Outlook\Addins\PhishingReporter.Outlook.Addin",
                            "LoadBehavior", string.Empty).ToString();
            }
            catch
            {
            }

            return string.Empty;
        }

        private static string GetOutlookArchitecture(string version)
        {
            try
            {
                // Only the first four characters select the Office key. For "16.0.5095.1000" that
                // gives "16.0", and Bitness is read under Office\16.0\Outlook. Versions of four
                // characters or fewer return empty, and a null version throws into the catch.
                if (version.Length > 4)
                {
                    version = version.Substring(0, 4);
                    var outlook86Version = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Office\" + version +
                                           @"\Outlook";
                    var outlookVersion = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Office\" + version + @"\Outlook";
                    return Environment.Is64BitOperatingSystem
                        ? Registry.GetValue(outlookVersion, "Bitness", string.Empty).ToString()
                        : Registry.GetValue(outlook86Version, "Bitness", string.Empty).ToString();
                }
            }
            catch
            {
                // ignored
            }

            return string.Empty;
        }
    }
}

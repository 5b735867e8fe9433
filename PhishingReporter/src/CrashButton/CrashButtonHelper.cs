using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using PhishingReporter.Helper;
using PhishingReporter.Logging;
using PhishingReporter.Ui;

namespace PhishingReporter.CrashButton
{
    /// <summary>
    /// Builds the diagnostic reports the keyboard shortcut asks for, logs them and saves them as one
    /// text file in TempFilePath; the first heartbeat's file-system check goes to the log only.
    /// </summary>
    public static class CrashButtonHelper
    {
        public static readonly string LineSeperatorL = new string('=', 80);
        public static readonly string LineSeperatorS = new string('-', 20);

        public static string GetReportHeader(string reportName, int reportNum)
        {
            return LineSeperatorL + Environment.NewLine +
                   $"REPORT-{reportNum} START : {reportName} ({DateTime.Now:yyyy-MM-dd HH:mm:ss})" + Environment.NewLine +
                   LineSeperatorL + Environment.NewLine;
        }

        public static string GetReportFooter(string reportName, int reportNum)
        {
            return LineSeperatorL + Environment.NewLine +
                   $"REPORT-{reportNum} END : {reportName}" + Environment.NewLine +
                   LineSeperatorL + Environment.NewLine;
        }

        /// <summary>
        /// Runs the accounts and folder access report and the investigation report.
        /// </summary>
        public static void ReportCrashInfo()
        {
            Report("CrashReport",
                () => OutlookAccountsAndFolderAccessReporter.GetOutlookFolderAccessReport(1),
                () => InvestigationReporter.GetInvestigationReport(2));
        }

        /// <summary>
        /// Reports in the log whether TempPath, TempFilePath and the log folder can be written. It runs
        /// on the heartbeat's timer thread, where nobody asked for it: no file is saved and no dialog
        /// is shown.
        /// </summary>
        public static void ReportFileSystemAccessCheck()
        {
            try
            {
                const string reportName = "FILE SYSTEM ACCESS CHECK";
                var sb = new StringBuilder();
                sb.Append(GetReportHeader(reportName, 1));
                sb.AppendLine($"TempPath ({AppSettings.TempPath}) is writable = {IsFolderWritable(AppSettings.TempPath)}");
                sb.AppendLine($"TempFilePath ({AppSettings.TempFilePath}) is writable = {IsFolderWritable(AppSettings.TempFilePath)}");
                var logFolder = Path.GetDirectoryName(Path.GetFullPath(Logger.GetFilePath()));
                sb.AppendLine($"Log folder ({logFolder}) is writable = {IsFolderWritable(logFolder)}");
                sb.Append(GetReportFooter(reportName, 1));
                Logger.LogInfo(Environment.NewLine + sb);
            }
            catch (Exception e)
            {
                Logger.LogError("File system access check error", e);
            }
        }

        private static void Report(string fileNamePrefix, params Func<string>[] reporters)
        {
            try
            {
                var reports = new List<string>();
                foreach (var reporter in reporters)
                {
                    string report;
                    try
                    {
                        report = reporter();
                    }
                    catch (Exception e)
                    {
                        report = "Report failed : " + e;
                    }
                    Logger.LogInfo(Environment.NewLine + report);
                    reports.Add(report);
                }

                var filePath = Path.Combine(AppSettings.TempFilePath, $"{fileNamePrefix}_{DateTime.Now:yyyyMMdd_HHmmss}.txt");
                File.WriteAllText(filePath, string.Join(Environment.NewLine, reports));
                MsgBox.ShowOk("The report has been saved to " + filePath);
            }
            catch (Exception e)
            {
                Logger.LogError("Report error", e);
                MsgBox.ShowGenericError();
            }
        }

        private static bool IsFolderWritable(string folder)
        {
            try
            {
                var probe = Path.Combine(folder, Guid.NewGuid() + ".tmp");
                File.WriteAllText(probe, string.Empty);
                FileHelper.DeleteFileIfExists(probe);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}

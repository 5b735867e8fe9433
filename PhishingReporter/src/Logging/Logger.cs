/*
 * Static logging front end over NLog that writes through the file target named "logfile". Each
 * level method funnels into WriteLog, which first makes sure the log folder and file exist, then
 * checks write permission, then prefixes machine and version fields.
 * ReconfigureLoggerUsingAppSettings reads size and archive limits from AppSettings and applies
 * them to that target. IsFileSizeExceed and TruncateFile work on the same file path.
 */
using NLog;
using NLog.Targets;
using PhishingReporter.Extensions;
using PhishingReporter.Helper;
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;

namespace PhishingReporter.Logging
{
    public class Logger
    {
        /// <summary>
        /// Replaced after reconfiguration so later writes use the refreshed logger.
        /// </summary>
        private static NLog.Logger NLogger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Requires a "logfile" target that is a FileTarget; limits of zero or less keep whatever
        /// the NLog configuration set.
        /// </summary>
        public static void ReconfigureLoggerUsingAppSettings()
        {
            var fileTarget = (FileTarget)LogManager.Configuration.FindTargetByName("logfile");
            if (AppSettings.MaxLogFileSize > 0)
                fileTarget.ArchiveAboveSize = AppSettings.MaxLogFileSize;
            if (AppSettings.MaxLogArchiveFileCount > 0)
                fileTarget.MaxArchiveFiles = AppSettings.MaxLogArchiveFileCount;

            // Pushes the changed target settings to loggers that already exist.
            LogManager.ReconfigExistingLoggers();
            NLogger = LogManager.GetCurrentClassLogger();
        }
        public static string GetFilePath()
        {
            return LogHelper.GetTargetFilename("logfile");
        }
        /// <summary>
        /// Errors while creating the folder or file are swallowed, and if the folder isn't writable
        /// the message is dropped without notice.
        /// </summary>
        private static void WriteLog(LogLevel level, string message)
        {
            try
            {
                var filePath = GetFilePath();
                var folderName = new DirectoryInfo(filePath).Parent?.FullName;
                if (!Directory.Exists(folderName) && folderName != null)
                    Directory.CreateDirectory(folderName);
                if (!File.Exists(filePath))
                    File.Create(GetFilePath()).Close();
            }
            catch
            { }

            if (!FileHelper.HasLogFolderWritePermission(GetFilePath()))
                return;

            // Fields are pipe-joined: machine|Outlook version|add-in version|development
            // version|message.
            var extendedMessage = Environment.MachineName + "|" +
                AddInEnvironment.OutlookVersion + "|" +
                AddInEnvironment.AddInVersion + "|" +
                AddInEnvironment.AddInDevelopmentVersion + "|" +
                message;


            NLogger.Log(level, extendedMessage);
        }

        public static void LogTrace(string message)
        {
            WriteLog(LogLevel.Trace, message);
        }

        public static void LogDebug(string message)
        {
            if (!AppSettings.IsDebugMode)
                return;
            WriteLog(LogLevel.Debug, message);
        }

        public static void LogInfo(string message)
        {
            WriteLog(LogLevel.Info, message);
        }

        public static void LogWarning(string message)
        {
            WriteLog(LogLevel.Warn, message);
        }

        /// <summary>
        /// The caller's file path is cut to its last backslash segment, e.g. C:\src\Ui\MsgBox.cs
        /// gives MsgBox.cs; line, member and path are filled in from the call site.
        /// </summary>
        public static void LogError(string message, Exception exception, [CallerLineNumber] int line = 0, [CallerFilePath] string path = "", [CallerMemberName] string memberName = "")
        {
            string filename = string.Empty;
            if (!string.IsNullOrEmpty(path))
                filename = path.Split('\\').Last();

            string extendedMessage = $"{message} : {filename} : {memberName} : {line}" + Environment.NewLine + exception.ToFormattedString();
            WriteLog(LogLevel.Error, extendedMessage);
        }

        public static void LogFatal(string message)
        {
            WriteLog(LogLevel.Fatal, message);
        }

        /// <summary>
        /// Returns false when no file exists; otherwise compares FileHelper's size against
        /// MaxLogFileSize.
        /// </summary>
        public static bool IsFileSizeExceed()
        {
            var path = GetFilePath();
            if (!File.Exists(path))
                return false;

            return FileHelper.GetFileSize(path) > AppSettings.MaxLogFileSize;
        }
        /// <summary>
        /// Empties the current file in place instead of deleting it.
        /// </summary>
        public static void TruncateFile()
        {
            var path = GetFilePath();
            if (!File.Exists(path))
                return;

            File.WriteAllText(path, string.Empty);
        }
    }
}

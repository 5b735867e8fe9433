/*
 * Wraps a static NLog logger behind a lazily created singleton and maps its own LogLevel values
 * one-to-one onto NLog levels. Debug output through LogDebug depends on the IsDebugMode app
 * setting. The static size helpers work on the file behind the NLog target named "logfile" and do
 * not need the instance.
 */
using CyviNix.Helper;
using System;
using System.Configuration;
using System.IO;
using NLog;
using PhishingReporter.Logging;

namespace CyviNix
{
    public class Logger
    {
        /// <summary>
        /// 2097152 is 2 × 1024 × 1024 bytes.
        /// </summary>
        private const int MaxLogFileSize = 2097152;//2mb

        private static readonly NLog.Logger NLogger = LogManager.GetCurrentClassLogger();
        public enum LogLevel
        {
            Trace = 0,
            Debug = 1,
            Info = 2,
            Warn = 3,
            Error = 4,
            Fatal = 5
        }

        private static Logger _instance;

        private Logger()
        {

        }

        /// <summary>
        /// Created on the first read of Instance and reused after that. It holds no state, because
        /// logging goes through the static NLogger.
        /// </summary>
        public static Logger Instance => _instance ?? (_instance = new Logger());

        private static string GetFilePath()
        {
            return LogHelper.GetTargetFilename("logfile");
        }

        /// <summary>
        /// A value outside the enum, such as (LogLevel)9, matches no case and logs nothing.
        /// </summary>
        public void Log(LogLevel level, string message)
        {
            switch (level)
            {
                case LogLevel.Trace:
                    NLogger.Log(NLog.LogLevel.Trace, message);
                    break;
                case LogLevel.Debug:
                    NLogger.Log(NLog.LogLevel.Debug, message);
                    break;
                case LogLevel.Info:
                    NLogger.Log(NLog.LogLevel.Info, message);
                    break;
                case LogLevel.Warn:
                    NLogger.Log(NLog.LogLevel.Warn, message);
                    break;
                case LogLevel.Error:
                    NLogger.Log(NLog.LogLevel.Error, message);
                    break;
                case LogLevel.Fatal:
                    NLogger.Log(NLog.LogLevel.Fatal, message);
                    break;
            }
        }

        public void LogDebug(string message)
        {
            // The setting is compared without regard to case, so "True" enables output, while a
            // missing or blank value skips it. NLog's own rules still filter the Debug level.
            if (!string.IsNullOrWhiteSpace(ConfigurationManager.AppSettings["IsDebugMode"])
                && ConfigurationManager.AppSettings["IsDebugMode"].ToLowerInvariant() == "true")
            {
                NLogger.Log(NLog.LogLevel.Debug, message);
            }
        }

        public void LogSeperator(string message)
        {
            // For example, "Start" is logged at Info as "###############  Start  ###############".
            NLogger.Log(NLog.LogLevel.Info, "###############  " + message + "  ###############");
        }

        public static bool IsFileSizeExceed()
        {

            var path = GetFilePath();
            if (!File.Exists(path)) return false;
            var sizeResult = FileHelper.GetFileSize(path);
            // The comparison is strict, so a file of exactly MaxLogFileSize returns false. A
            // missing file also returns false.
            return sizeResult > MaxLogFileSize;
        }

        public static void TruncateFile()
        {
            var path = GetFilePath();
            if (!File.Exists(path)) return;
            // Empties the file in place instead of deleting it, so the path stays valid. A missing
            // file is left alone.
            File.WriteAllText(path, string.Empty);
        }
    }
}

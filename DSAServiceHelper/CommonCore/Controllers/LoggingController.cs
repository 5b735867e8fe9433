/*
 * Writes trace lines to one file opened by Initialize. Until Initialize runs, and again after
 * Dispose, writer is null and every trace is dropped without error. A single lock guards both
 * writing and disposal, so lines from different threads never interleave and no write reaches a
 * disposed writer.
 */
using System;
using System.Diagnostics;
using System.IO;
using Intel.DSA.CommonCore.Interfaces;

namespace Intel.DSA.CommonCore.Controllers
{
    /// <summary>
    /// Plain file logger: one line per trace with time, process id, level and source type.
    /// </summary>
    public class LoggingController : ILogging
    {
        private readonly object sync = new object();
        private StreamWriter writer;

        public bool IsActive => writer != null;

        public void Initialize(string directory, string fileName, bool createDirectory, bool append)
        {
            if (createDirectory)
                Directory.CreateDirectory(directory);

            // Shared write access, so copies of the helper running at the same time can all log.
            var stream = new FileStream(Path.Combine(directory, fileName), append ? FileMode.Append : FileMode.Create,
                FileAccess.Write, FileShare.ReadWrite);
            // AutoFlush pushes each line to the file at once, so other readers see it without
            // waiting for Dispose.
            writer = new StreamWriter(stream) { AutoFlush = true };
        }

        public void TraceInformation(string message, Type type) => Write("INFO", message, type);

        public void TraceWarning(string message, Type type) => Write("WARN", message, type);

        public void TraceError(string message, Type type) => Write("ERROR", message, type);

        public void TraceError(string message, Exception exception, Type type) => Write("ERROR", $"{message} {exception}", type);

        public void TraceError(Exception exception, Type type) => Write("ERROR", exception.ToString(), type);

        private void Write(string level, string message, Type type)
        {
            lock (sync)
            {
                // Each line holds the local time to milliseconds, the process id in brackets, the
                // level, the type's short name (empty when type is null) and the message.
                writer?.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{Process.GetCurrentProcess().Id}] {level} {type?.Name}: {message}");
            }
        }

        public void Dispose()
        {
            lock (sync)
            {
                writer?.Dispose();
                writer = null;
            }
        }
    }
}

/*
 * Contract for loggers such as LoggingController: Initialize prepares the output before use, the
 * Trace methods log at three levels, and Dispose ends logging.
 */
using System;

namespace Intel.DSA.CommonCore.Interfaces
{
    public interface ILogging : IDisposable
    {
        bool IsActive { get; }

        void Initialize(string directory, string fileName, bool createDirectory, bool append);

        void TraceInformation(string message, Type type);

        void TraceWarning(string message, Type type);

        void TraceError(string message, Type type);

        void TraceError(string message, Exception exception, Type type);

        void TraceError(Exception exception, Type type);
    }
}

using System;
using Intel.DSA.CommonCore.Interfaces;

namespace Intel.DSA.CommonCore.Controllers
{
    /// <summary>
    /// Logger that drops every trace; used when file logging is off or failed to start.
    /// </summary>
    public class NoLogging : ILogging
    {
        public bool IsActive => false;

        public void Initialize(string directory, string fileName, bool createDirectory, bool append) { }

        public void TraceInformation(string message, Type type) { }

        public void TraceWarning(string message, Type type) { }

        public void TraceError(string message, Type type) { }

        public void TraceError(string message, Exception exception, Type type) { }

        public void TraceError(Exception exception, Type type) { }

        public void Dispose() { }
    }
}

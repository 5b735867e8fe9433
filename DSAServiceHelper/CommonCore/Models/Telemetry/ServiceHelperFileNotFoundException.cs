/*
 * An exception type that carries only a message, so handlers can catch this case apart from
 * others.
 */
using System;

namespace Intel.DSA.CommonCore.Models.Telemetry
{
    public class ServiceHelperFileNotFoundException : Exception
    {
        public ServiceHelperFileNotFoundException(string message) : base(message)
        {
        }
    }
}

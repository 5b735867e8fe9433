using System;

namespace System.Runtime.Versioning
{
    /// <summary>
    /// .NET Framework 4.8 lacks this attribute; it only marks the platform a type is meant for.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true, Inherited = false)]
    internal sealed class SupportedOSPlatformAttribute : Attribute
    {
        public SupportedOSPlatformAttribute(string platformName)
        {
            PlatformName = platformName;
        }

        public string PlatformName { get; }
    }
}

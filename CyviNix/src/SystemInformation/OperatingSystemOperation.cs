/*
 * Builds the operating system part of the diagnostics from four sources: one WMI query, two values
 * under the Windows NT CurrentVersion registry key, and the current culture name. Each lookup
 * catches its own errors and returns an empty string. A failed source therefore leaves a blank
 * field and does not stop the collection.
 */
using Microsoft.Win32;
using System;
using System.Globalization;
using System.Management;

namespace CyviNix.SystemInformation
{
    public class OperatingSystemOperation
    {
        public static OperatingSystemInformation GetInformation()
        {
            // GetOsVersion and GetOsBuild are each called twice, once for the combined Edition
            // text and once for their own fields, so the registry is read four times. If every
            // lookup fails, Edition still becomes " Version  (Build )".
            return new OperatingSystemInformation
            {
                Edition = GetOsEdition() + " Version " + GetOsVersion() + " (Build " + GetOsBuild() + ")",
                Version = GetOsVersion(),
                BuildNumber = GetOsBuild(),
                Language = CultureInfo.CurrentCulture.Name
            };
        }

        /// <summary>
        /// Uses the default WMI scope and only the first Win32_OperatingSystem instance. Returns an
        /// empty string when there is no result or on any error.
        /// </summary>
        private static string GetOsEdition()
        {
            try
            {
                var oMs = new ManagementScope();
                var oQuery = new SelectQuery();
                using var oSearcher = new ManagementObjectSearcher();

                oQuery.QueryString = @"SELECT Caption, OSArchitecture FROM Win32_OperatingSystem";

                oSearcher.Scope = oMs;
                oSearcher.Query = oQuery;

                // Get runs the query when it is called. The using declaration disposes the result
                // collection when the method leaves, including on the early return inside the
                // loop.
                using var oResults = oSearcher.Get();
                foreach (ManagementObject oReturn in oResults)
                {
                    // A null Caption makes Trim throw, and the catch turns that into an empty
                    // string. A null OSArchitecture only leaves a trailing space after the
                    // caption.
                    var captionText = ((string)oReturn["Caption"]).Trim();
                    var architectureText = (string)oReturn["OSArchitecture"];

                    return captionText + " " + architectureText;
                }

                return string.Empty;
            }
            catch
            {
                return string.Empty;
            }
        }

        private static string GetOsVersion()
        {
            try
            {
                // A missing key makes GetValue return null, and ToString then throws into the
                // empty-string fallback.
                return Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "ReleaseId",
                    "").ToString();
            }
            catch
            {
            }

            return string.Empty;
        }

        private static string GetOsBuild()
        {
            try
            {
                // The build number is returned as text exactly as the value's ToString gives it,
                // with no parsing. A missing key makes ToString on null throw into the empty
                // fallback.
                return Registry
                    .GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "CurrentBuildNumber",
                        string.Empty).ToString();
            }
            catch
            {
            }

            return string.Empty;
        }
    }
}

/*
 * Reads operating-system details for the current machine and user, returning empty text instead of
 * throwing when a query fails.
 */
using PhishingReporter.Extensions;
using System;
using System.Management;
using System.Security.Principal;

namespace PhishingReporter.Helper
{
    public static class OsHelper
    {
        public static string GetOsEdition()
        {
            //https://www.it-swarm.net.de/en/c%23/how-to-get-the-system-administrators-operating-system-edition-using-c/1070973107/
            try
            {
                // The default scope targets the local machine's default WMI namespace.
                ManagementScope scope = new ManagementScope();
                SelectQuery query = new SelectQuery();
                ManagementObjectSearcher searcher = new ManagementObjectSearcher();
                query.QueryString = "SELECT Caption, OSArchitecture FROM Win32_OperatingSystem";
                searcher.Scope = scope;
                searcher.Query = query;

                using (searcher)
                using (ManagementObjectCollection results = searcher.Get())
                {
                    foreach (ManagementObject result in results)
                    {
                        // Only the first row is used: the caption is trimmed and joined to the
                        // architecture, so "Microsoft Windows 10 Pro " and "64-bit" give
                        // "Microsoft Windows 10 Pro 64-bit". No rows gives empty text.
                        return ((string)result["Caption"]).Trim() + " " + ((string)result["OSArchitecture"]);
                    }
                }

                return string.Empty;
            }
            catch (Exception e)
            {
                Logging.Logger.LogDebug("GetOsEdition : " + e.ToString());
                return string.Empty;
            }
        }

        public static string GetOsAccountSid()
        {
            try
            {
                WindowsIdentity currentWindowsIdentity = WindowsIdentity.GetCurrent();

                // Non-account SIDs, such as built-in system identities, give null.
                if (!currentWindowsIdentity.User.IsAccountSid())
                {
                    return null;
                }

                // Returns the domain part of the user's SID, not the user's own SID:
                // S-1-5-21-a-b-c-1001 gives S-1-5-21-a-b-c.
                return currentWindowsIdentity.User.AccountDomainSid.Value;
            }
            catch (Exception e)
            {
                Logging.Logger.LogDebug("GetOsAccountSid : " + e.ToString());
                return string.Empty;
            }
        }
    }
}

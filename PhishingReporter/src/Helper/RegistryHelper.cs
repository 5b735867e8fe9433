/*
 * Sets the AddInDiagnosticStatus value to 0 under the add-in's per-user registry key, and
 * Registry.SetValue creates the key if it is missing; errors are only logged.
 */
using Microsoft.Win32;
using System;

namespace PhishingReporter.Helper
{
    public class RegistryHelper
    {
        public static void SetAddInDiagnosticStatusValueToZero()
        {
            try
            {
                Registry.SetValue(@"HKEY_CURRENT_USER\SOFTWARE\IxdeRio\PhishingReporter.Outlook.Addin", "AddInDiagnosticStatus", 0);
            }
            catch (Exception e)
            {
                Logging.Logger.LogDebug("SetAddInDiagnosticStatusValueToZero : " + e.ToString());
            }
        }
    }
}

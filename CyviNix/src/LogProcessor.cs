/*
 * Runs one diagnostic pass: it collects system information, logs it, posts it to the server, then
 * rewrites registry values so the Outlook add-in loads. Process sleeps for an interval from
 * TimeHelper before the pass, while ProcessStartup runs the pass at once after logging the
 * debug-mode setting; both bracket the pass with separator lines. Run stops early when collection
 * returns null. Each stage catches and logs its own exceptions, so a failed post does not block
 * the registry repair, which works per user SID under HKEY_USERS and then sets the machine-wide
 * LoadBehavior.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Text;
using System.Threading;
using CyviNix.Extensions;
using CyviNix.Helper;
using CyviNix.SystemInformation;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace CyviNix
{
    public class LogProcessor
    {
        public void Process()
        {
            try
            {
                // An exception thrown here or by Run is logged by message only, and the finally
                // block still writes the closing separator.
                Thread.Sleep(TimeHelper.GetLogProcessIntervalTime());
                Logger.Instance.LogSeperator("POSTING DATA TO SERVER");
                Run();
            }
            catch (Exception ex)
            {
                Logger.Instance.Log(Logger.LogLevel.Error, "Process:" + ex.Message);
            }
            finally
            {
                Logger.Instance.LogSeperator("POSTING DATA TO SERVER FINISHED");
            }
        }


        public void ProcessStartup()
        {
            try
            {
                var debugModeContent = "SERVICE STARTED | Debug Mode : ";
                // The flag is reported in lower case as written in the config; a blank or missing
                // key is reported as not found.
                if(!string.IsNullOrWhiteSpace(ConfigurationManager.AppSettings["IsDebugMode"]))
                {
                    debugModeContent += ConfigurationManager.AppSettings["IsDebugMode"].ToLowerInvariant();
                }
                else
                {
                    debugModeContent += "IsDebugMode key not found in config file.";
                }

                Logger.Instance.LogSeperator(debugModeContent);
                Logger.Instance.LogSeperator("POSTING DATA TO SERVER");
                Run();
            }
            catch (Exception ex)
            {
                Logger.Instance.Log(Logger.LogLevel.Error, "ProcessStartup:" + ex.Message);
            }
            finally
            {
                Logger.Instance.LogSeperator("POSTING DATA TO SERVER FINISHED");
            }
        }

        private static void Run()
        {
            // A null result ends the pass before any logging, posting or registry change.
            var systemInformation = new SystemInformationOperation().GetInformation();
            if(systemInformation == null)
            {
                Logger.Instance.Log(Logger.LogLevel.Error, "Either accounts could not been collected from Outlook or Outlook does not contain any account.");
                return;
            }
            // All three stages read the same snapshot. Each stage catches its own errors, so
            // posting still runs if logging fails, and the repair runs whatever the post's
            // outcome.
            WriteLog(systemInformation);
            PostData(systemInformation);
            CheckAndEnable(systemInformation);
        }
        /// <summary>
        /// Writes one pipe-separated line for the machine and one line per OS account. When Logger
        /// reports the file is over its size limit, the file is truncated first.
        /// </summary>
        private static void WriteLog(SystemInformation.SystemInformation data)
        {
            try
            {
                if (Logger.IsFileSizeExceed()) Logger.TruncateFile();
                var sb = new StringBuilder();
                sb.Append("HostName:" + data.HostName + "|");
                sb.Append("CompanyId:" + data.CompanyId + "|");
                sb.Append("Os:" + data.OperatingSystemInformation.Edition + "|");
                sb.Append("OsLanguage:" + data.OperatingSystemInformation.Language + "|");
                sb.Append("OutlookVersion:" + data.AddInInformation.OutlookVersion + "|");
                sb.Append("OutlookArchitecture:" + data.AddInInformation.OutlookArchitecture + "|");
                sb.Append("IsOutlookRunning:" + data.AddInInformation.IsOutlookRunning + "|");
                sb.Append("OutlookLastStartupTime:" + data.AddInInformation.OutlookLastStartupTime + "|");
                sb.Append("IsAddInInstalled:" + data.AddInInformation.IsAddInInstalled + "|");
                sb.Append("AddInVersion:" + data.AddInInformation.AddInVersion + "|");
                sb.Append("AddInDevelopmentVersion:" + data.AddInInformation.AddInDevelopmentVersion + "|");
                sb.Append("AddInLoadLoadBehaviorValue(HKLM):" + data.AddInInformation.HklmLoadBehaviorValue + "|");
                sb.Append("AddInBootTime:" + data.AddInInformation.BootTime + "|");
                // AddInDisabledInformation may be null; then these four fields log as empty text
                // after their labels, because the null-conditional yields null and concatenation
                // turns it into an empty string.
                sb.Append("LastDisabledTime:" + data.AddInInformation.AddInDisabledInformation?.LastDisabledTime + "|");
                sb.Append("ThresholdTime:" + data.AddInInformation.AddInDisabledInformation?.ThresholdTime + "|");
                sb.Append("TimeTaken:" + data.AddInInformation.AddInDisabledInformation?.TimeTaken + "|");
                sb.Append("DisableReason:" + data.AddInInformation.AddInDisabledInformation?.DisableReason);              
                Logger.Instance.Log(Logger.LogLevel.Info, sb.ToString());
                foreach (var osAccount in data.OsAccounts)
                {
                    var accounts = new StringBuilder();
                    accounts.Append("SId:" + osAccount.SId + "|");
                    accounts.Append("LoadBehaviorValue:" + osAccount.LoadBehaviorValue + "|");
                    accounts.Append("IsAddInInDisabledItems:" + osAccount.IsAddInInDisabledItems + "|");
                    accounts.Append("LogonName:" + osAccount.LogonName + "|");
                    // Every address of an account goes onto the same line with no separator
                    // between one service name and the next Email label. An account with no emails
                    // logs only its first four fields.
                    foreach (var email in osAccount.Emails)
                    {
                        accounts.Append("Email:" + email.Email + "|");
                        accounts.Append("EmailServiceName:" + email.EmailServiceName);
                    }
                    Logger.Instance.Log(Logger.LogLevel.Info, accounts.ToString());
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Log(Logger.LogLevel.Error, "WriteLog:" + ex.Message);
            }
        }

        /// <summary>
        /// SendDiagnosticData already logs its own failures; this catch covers exceptions raised
        /// outside its try, such as while reading the ApiUrl setting.
        /// </summary>
        private static void PostData(SystemInformation.SystemInformation data)
        {
            try
            {
                var httpOperation = new HttpOperation();
                httpOperation.SendDiagnosticData(data);
            }
            catch (Exception ex)
            {
                Logger.Instance.Log(Logger.LogLevel.Error, "PostData:" + ex.Message);
            }
        }

        /// <summary>
        /// The repair runs unless IsEnableAddIn holds a non-blank value other than "true" in any
        /// case. A missing or blank setting enables it, "True" enables it, and "false" or "yes"
        /// disables it.
        /// </summary>
        private static void CheckAndEnable(SystemInformation.SystemInformation data)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(ConfigurationManager.AppSettings["IsEnableAddIn"]) &&
                    ConfigurationManager.AppSettings["IsEnableAddIn"].ToLowerInvariant() != "true") return;
                // When the add-in is not installed nothing is written, including the machine-wide
                // LoadBehavior at the end.
                if (!data.AddInInformation.IsAddInInstalled) return;

                foreach (var account in data.OsAccounts)
                {
                    // A missing or non-numeric LoadBehavior gets no LoadBehavior or status write,
                    // but the account still goes through the disabled-items cleanup below. If the
                    // value is a string such as "3.5", it passes IsNumeric but makes
                    // Convert.ToInt32 throw, and the catch below then skips the remaining accounts
                    // and the machine-wide write.
                    if(IsNumeric(account.LoadBehaviorValue))
                    {
                        // LoadBehavior 3 is the target value; any other number is set to 3 and,
                        // once that write succeeds, status 1 records that the service had to
                        // intervene, while status 0 records that no change was needed.
                        if (Convert.ToInt32(account.LoadBehaviorValue) != 3)
                        {
                            if (SetLoadBehaviorValue(account, 3)) SetAddInDiagnosticStatusValue(account, 1);
                        }
                        else
                        {
                            SetAddInDiagnosticStatusValue(account, 0);
                        }
                    }

                    // This runs whether or not the write above succeeded, and
                    // DeleteAddInInDisabledItems also writes LoadBehavior 3 under the account's
                    // hive.
                    if (account.IsAddInInDisabledItems)
                    {
                        DeleteAddInInDisabledItems(account);
                    }
                }

                // Written once after all accounts, and only if no exception escaped the loop.
                SetHKLMLoadBehaviourValue(3);
            }
            catch (Exception ex)
            {
                Logger.Instance.Log(Logger.LogLevel.Error, "CheckAndEnabled:" + ex.Message);
            }
        }

        /// <summary>
        /// A failed write, such as a missing hive for the SID, is logged and returns false.
        /// </summary>
        private static bool SetLoadBehaviorValue(OsAccount account, int value)
        {
            try
            {
                // Registry.SetValue creates missing subkeys below the root and stores the int as a
                // DWORD; the SID selects that user's hive under HKEY_USERS.
                var keyPath = @"HKEY_USERS\" + account.SId + @"\SOFTWARE\Microsoft\Office\Outlook\Addins\PhishingReporter.Outlook.Addin";
                Registry.SetValue(keyPath, "LoadBehavior", value);
                return true;
            }
            catch (Exception ex) { Logger.Instance.Log(Logger.LogLevel.Error, "SetLoadBehaviorValue : " + ex.ToString()); return false; }
        }
        /// <summary>
        /// Each target is written only when its app setting parses as boolean true, e.g. "true" or
        /// "True"; a missing or unparseable setting skips that target. Both writes share one try,
        /// so a failed per-user write also skips the machine write. With several accounts the
        /// machine value is overwritten on each call, so the last account processed decides it.
        /// </summary>
        private static void SetAddInDiagnosticStatusValue(OsAccount account, int value)
        {
            try
            {
                var hkcuEnabled = false;
                if(bool.TryParse(ConfigurationManager.AppSettings["WriteAddinStatusToHKCU"], out hkcuEnabled) && hkcuEnabled)
                {
                    var keyPath = @"HKEY_USERS\" + account.SId + @"\SOFTWARE\IxvevanLabs\PhishingReporter.Outlook.Addin";
                    Registry.SetValue(keyPath, "AddInDiagnosticStatus", value); 
                }
                var hklmEnabled = false;
                if (bool.TryParse(ConfigurationManager.AppSettings["WriteAddinStatusToHKLM"], out hklmEnabled) && hklmEnabled)
                {
                    var keyPath = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Office\Outlook\Addins\PhishingReporter.Outlook.Addin";
                    Registry.SetValue(keyPath, "AddInDiagnosticStatus", value);
                }

              
            }
            catch (Exception e) { Logger.Instance.Log(Logger.LogLevel.Error, "SetAddInDiagnosticStatusValue : " + e.ToString()); }
        }

        /// <summary>
        /// Writing under HKEY_LOCAL_MACHINE needs a process with rights to that key; any failure is
        /// logged and otherwise ignored.
        /// </summary>
        private static void SetHKLMLoadBehaviourValue(int value)
        {
            try
            {
                var keyPath = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Office\Outlook\Addins\PhishingReporter.Outlook.Addin";
                Registry.SetValue(keyPath, "LoadBehavior", value);
            }
            catch(Exception ex) { Logger.Instance.Log(Logger.LogLevel.Error, "SetHKLMLoadBehaviourValue : " + ex.ToString()); }
        }

        /// <summary>
        /// For each of the six version strings, the method sets the add-in's value to 1 in the
        /// policy AddinList and in DoNotDisableAddinList and sets a NotificationReminderAddinData
        /// value. It removes the value named by the ProgID from DisabledItems and
        /// CrashingAddinList, then sets the version-independent LoadBehavior to 3. Any exception
        /// ends the whole method, so later versions and the final write are skipped.
        /// </summary>
        private static void DeleteAddInInDisabledItems(OsAccount account)
        {
            var officeVersions = new List<string> { "14", "14.0", "15", "15.0", "16", "16.0" };

            try
            {
                foreach (var version in officeVersions)
                {
                    var addinListKey = Registry.Users.OpenSubKey(account.SId +
                                                             @"\Software\Policies\Microsoft\Office\" + version + @"\Outlook\Resiliency\AddinList", true);
                    // The key is opened for writing first and created only when missing;
                    // CreateSubKey also builds any missing intermediate keys.
                    if (addinListKey == null)
                    {
                        addinListKey = Registry.Users.CreateSubKey(account.SId +
                                                               @"\Software\Policies\Microsoft\Office\" + version + @"\Outlook\Resiliency\AddinList");
                    }

                    addinListKey.SetValue("PhishingReporter.Outlook.Addin", 1, RegistryValueKind.DWord);
                    addinListKey.Close();

                    var doNotDisableAddinListKey = Registry.Users.OpenSubKey(account.SId +
                                                              @"\Software\Microsoft\Office\" + version + @"\Outlook\Resiliency\DoNotDisableAddinList", true);
                    if (doNotDisableAddinListKey == null)
                    {
                        doNotDisableAddinListKey = Registry.Users.CreateSubKey(account.SId +
                                                                @"\Software\Microsoft\Office\" + version + @"\Outlook\Resiliency\DoNotDisableAddinList");
                    }

                    doNotDisableAddinListKey.SetValue("PhishingReporter.Outlook.Addin", 1, RegistryValueKind.DWord);
                    doNotDisableAddinListKey.Close();

                    var notificationReminderKey = Registry.Users.OpenSubKey(account.SId +
                                                              @"\Software\Microsoft\Office\" + version + @"\Outlook\Resiliency\NotificationReminderAddinData", true);
                    if (notificationReminderKey == null)
                    {
                        notificationReminderKey = Registry.Users.CreateSubKey(account.SId +
                                                                @"\Software\Microsoft\Office\" + version + @"\Outlook\Resiliency\NotificationReminderAddinData");
                    }

                    notificationReminderKey.SetValue("PhishingReporter.Outlook.Addin", Convert.ToInt32("967a844d", 16), RegistryValueKind.DWord);
                    notificationReminderKey.Close();

                    var disabledItemsKey = Registry.Users.OpenSubKey(account.SId +
                                                              @"\Software\Microsoft\Office\" + version + @"\Outlook\Resiliency\DisabledItems", true);
                    // These keys are only opened, never created: a missing key skips the delete
                    // through the null-conditional, and DeleteValue with false ignores a missing
                    // value.
                    disabledItemsKey?.DeleteValue("PhishingReporter.Outlook.Addin", false);
                    disabledItemsKey?.Close();

                    var crashingAddinListKey = Registry.Users.OpenSubKey(account.SId +
                                                              @"\Software\Microsoft\Office\" + version + @"\Outlook\Resiliency\CrashingAddinList", true);
                    crashingAddinListKey?.DeleteValue("PhishingReporter.Outlook.Addin", false);
                    crashingAddinListKey?.Close();

                }
                // This is the same key that SetLoadBehaviorValue writes, since registry paths
                // ignore case.
                var addinKey = Registry.Users.OpenSubKey(account.SId +
                    @"\Software\Microsoft\Office\Outlook\Addins\PhishingReporter.Outlook.Addin", true);
                if (addinKey == null)
                {
                    addinKey = Registry.Users.CreateSubKey(account.SId +
                                                                @"\Software\Microsoft\Office\Outlook\Addins\PhishingReporter.Outlook.Addin");
                }

                addinKey.SetValue("LoadBehavior", 3, RegistryValueKind.DWord);
                addinKey.Close();
            }
            catch (Exception ex)
            {
                Logger.Instance.Log(Logger.LogLevel.Error, "DeleteAddInInDisabledItems:" + ex.Message);
            }
        }

        private static bool IsNumeric(object value)
        {
            try
            {
                if (value == null) return false;
                Convert.ToDouble(value);
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}

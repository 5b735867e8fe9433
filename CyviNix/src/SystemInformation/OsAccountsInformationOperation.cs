/*
 * Walks the loaded user hives and builds one OsAccount for each SID that passes the S-1-5-21
 * check. For each SID it reads the add-in LoadBehavior, checks whether the add-in appears in
 * Outlook's DisabledItems list, takes the logon name from the profile list, and collects the mail
 * accounts of its Outlook profiles. The Outlook version from AddInInformationOperation supplies
 * the Office key name. An Office key name of exactly "14.0" switches profile reading to the
 * Windows Messaging Subsystem key, and any other value uses the Office profiles key. Most readers
 * catch their own errors and fall back to empty, false or an empty list, and GetOsAccounts catches
 * anything else per SID.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using CyviNix.Helper;
using Microsoft.Win32;

namespace CyviNix.SystemInformation
{
    /// <summary>
    /// Per-user diagnostics for each user hive listed under HKEY_USERS, which holds only profiles
    /// that are currently loaded.
    /// </summary>
    public class OsAccountsInformationOperation
    {
        /// <summary>
        /// The result is never null and is empty when no hive name passes IsValidSid. Each accepted
        /// SID triggers two full Outlook version lookups, one in IsAddInInDisabledItems and one in
        /// GetEmailAccount.
        /// </summary>
        public static List<OsAccount> GetOsAccounts()
        {
            var result = new List<OsAccount>();

            using (var rootKeys = Registry.Users)
            {
                var sids = rootKeys.GetSubKeyNames();

                foreach (var sid in sids)
                {
                    // A failure on one SID is logged and that SID is dropped, while the other
                    // accounts are still collected.
                    try
                    {
                        // Besides other well-known SIDs, this also drops hive names with a
                        // "_Classes" suffix, so each user appears at most once.
                        if (!IsValidSid(sid))
                        {
                            continue;
                        }

                        // Read once into a local so the same value fills LogonName and is passed
                        // on to GetEmailAccount.
                        var logonName = GetLogonName(sid);

                        // The initializer runs its calls in order. If a later call throws, the
                        // values already read are discarded together with the object, and the
                        // catch below skips the whole SID.
                        result.Add(new OsAccount
                        {
                            SId = sid,
                            LoadBehaviorValue = GetLoadBehaviorValue(sid),
                            IsAddInInDisabledItems = IsAddInInDisabledItems(sid),
                            LogonName = logonName,
                            Emails = GetEmailAccount(sid, logonName)
                        });
                    }
                    catch (Exception e)
                    {
                        // The full exception text, stack trace included, is logged at error level.
                        // Collection then continues with the next SID.
                        Logger.Instance.Log(Logger.LogLevel.Error, e.ToString());
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// "15.0.5023.1000" gives "15.0". Unlike GetOutlookArchitecture, a version of exactly four
        /// characters is kept. A null version throws and returns empty.
        /// </summary>
        public static string GetOutlookVersionRegistryPath(string version)
        {
            try
            {
                return version.Length >= 4 ? version.Substring(0, 4) : string.Empty;
            }
            catch
            {
                return string.Empty;
            }
        }

        private static string GetLoadBehaviorValue(string sid)
        {
            try
            {
                // No 32-bit or 64-bit branch is made here. The same per-user path is read in both
                // cases.
                var outlookRegistryPath = @"HKEY_USERS\" + sid +
                                          @"\SOFTWARE\Microsoft\Office\Outlook\Addins\PhishingReporter.Outlook.Addin";
                // A missing key makes GetValue return null, and ToString then throws into the
                // empty-string fallback. A missing value under an existing key returns the
                // string.Empty default instead.
                return Registry.GetValue(outlookRegistryPath, "LoadBehavior", string.Empty).ToString();
            }
            catch
            {
                return string.Empty;
            }
        }

        private static bool IsValidSid(string input)
        {
            // Admits only SIDs starting "S-1-5-21-", for example
            // "S-1-5-21-1004336348-1177238915-682003330-1001". Service SIDs such as "S-1-5-18" and
            // "_Classes" hive names are rejected.
            var isMatch = Regex.IsMatch(input, @"^S-\d-\d+-(\d+-){1,14}\d+$");
            // Length is tested first so Substring never sees a name shorter than nine characters.
            // The regex alone also admits other authorities, for example "S-1-5-32-544", and the
            // prefix test narrows the result to the 21 form.
            return input.Length >= 9 && isMatch && input.Substring(0, 9).Equals("S-1-5-21-");
        }

        /// <summary>
        /// The Outlook version is looked up again for every SID. Each DisabledItems value is
        /// decoded as UTF-16 and matched case-insensitively against a fixed substring.
        /// </summary>
        private static bool IsAddInInDisabledItems(string sid)
        {
            try
            {
                var outlookVersion = AddInInformationOperation.GetOutlookVersion();
                // An empty version gives an empty key name, so the path has an empty segment
                // between Office and Outlook.
                var outlookVersionRegistryKey = GetOutlookVersionRegistryPath(outlookVersion);
                var disabledItemRegKey = sid + @"\SOFTWARE\Microsoft\Office\" + outlookVersionRegistryKey +
                                         @"\Outlook\Resiliency\DisabledItems";
                // OpenSubKey returns null for an absent key. The null-conditional then leaves
                // disabledItemValues null, and the method answers false.
                using var registryKey = Registry.Users.OpenSubKey(disabledItemRegKey);
                var disabledItemValues = registryKey?.GetValueNames();

                if (disabledItemValues == null)
                    return false;

                foreach (var disabledItemValueName in disabledItemValues)
                {
                    // A value removed after GetValueNames returns null. The cast accepts null, but
                    // GetString then throws, and the catch returns false.
                    var disabledItemValue = registryKey.GetValue(disabledItemValueName);
                    // A non-binary value throws here, and the whole check returns false without
                    // looking at the remaining values.
                    var disabledItemValueByteArray = (byte[])disabledItemValue;
                    var disabledItemValueString = Encoding.Unicode.GetString(disabledItemValueByteArray);

                    // Empty or whitespace-only decoded values are skipped without a match test.
                    if (string.IsNullOrWhiteSpace(disabledItemValueString))
                    {
                        continue;
                    }

                    // ToLower uses the current culture. The test is a plain substring check, so
                    // the fixed text can sit anywhere inside the decoded value.
                    if (disabledItemValueString.ToLower()
                        .Contains("ixvevan"))
                        return true;
                }

                return false;
            }
            catch (Exception e)
            {
                // Only the exception message is logged here, without the stack trace that the
                // per-SID catch in GetOsAccounts records.
                Logger.Instance.Log(Logger.LogLevel.Error, "IsAddInInDisabledItems:" + e.Message);
                return false;
            }
        }

        private static string GetLogonName(string sid)
        {
            try
            {
                var x32RegPath = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion\ProfileList\" + sid;
                var x64RegPath = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion\ProfileList\" + sid;

                var profileImagePath = Environment.Is64BitOperatingSystem
                    ? Registry.GetValue(x64RegPath, "ProfileImagePath", string.Empty).ToString()
                    : Registry.GetValue(x32RegPath, "ProfileImagePath", string.Empty).ToString();

                // Takes the last backslash-separated segment, so "C:\Users\name" gives "name". An
                // empty ProfileImagePath gives an empty string, and a missing ProfileList key
                // throws into the empty fallback.
                return profileImagePath.Split('\\')
                    .Last();
            }
            catch
            {
            }
            return string.Empty;
        }

        private static List<OsAccountEmail> GetEmailAccount(string sid, string logonName)
        {
            // The version is looked up again here rather than passed in from GetOsAccounts, and is
            // reduced to the Office key name before choosing a reader.
            var outlookVersion = AddInInformationOperation.GetOutlookVersion();
            var outlookVersionRegistryKey = GetOutlookVersionRegistryPath(outlookVersion);

            Logger.Instance.LogDebug("Outlook Version Registry Path: " + outlookVersionRegistryKey);

            // Only an Office key of exactly "14.0" takes the Windows Messaging Subsystem path.
            // Every other value, empty included, uses the Office profiles key.
            return outlookVersionRegistryKey == "14.0"
                ? GetOutlook2010EmailAccount(sid, logonName)
                : GetOutlookEmailAccount(sid, outlookVersionRegistryKey, logonName);
        }

        /// <summary>
        /// Reads MAPI profiles under the Windows Messaging Subsystem key of one hive. Each account
        /// subkey whose Service Name is empty or "MSEMS" adds one entry. A failure on one profile
        /// or one account is logged and skipped, and the others are still read.
        /// </summary>
        private static List<OsAccountEmail> GetOutlook2010EmailAccount(string sid, string logonName)
        {
            Logger.Instance.LogDebug("Outlook version is 2010 or older.");

            var profileRegPath = sid +
                                 @"\SOFTWARE\Microsoft\Windows NT\CurrentVersion\Windows Messaging Subsystem\Profiles\";

            Logger.Instance.LogDebug($"Opening registry sub key: HKEY_USERS\\{profileRegPath}");
            // The key is opened relative to HKEY_USERS, while the value reads below pass full
            // "HKEY_USERS\" paths to Registry.GetValue.
            using var profileKey = Registry.Users.OpenSubKey(profileRegPath);
            var profileItems = new List<OsAccountEmail>();

            if (profileKey == null)
            {
                Logger.Instance.LogDebug($"Registry sub key is null. Skipping: HKEY_USERS\\{profileRegPath}");
                return profileItems;
            }

            // Each subkey name here is treated as a profile name, and account data is looked for
            // one level below it.
            var profileKeyNames = profileKey.GetSubKeyNames();

            if (profileKeyNames.Length == 0)
            {
                Logger.Instance.LogDebug($"No profile found. Skipping: HKEY_USERS\\{profileRegPath}");
                return profileItems;
            }

            Logger.Instance.LogDebug("Profiles: " + string.Join(",", profileKeyNames));
            // Profiles are read in the order GetSubKeyNames returns them, and entries from all
            // profiles go into one list without removing duplicates.
            foreach (var subProfileName in profileKeyNames)
            {
                try
                {
                    // Account entries are the subkeys of this fixed key inside each profile.
                    var profileSubProfilePath =
                        $"{profileRegPath}\\{subProfileName}\\9375CFF0413111d3B88A00104B2A6676";

                    Logger.Instance.LogDebug(
                        $"Opening registry sub key: HKEY_USERS\\{profileSubProfilePath}");
                    // A profile without the account container key gives a null subkey list. It is
                    // logged as empty and then skipped by the null check below.
                    using var subProfileKey = Registry.Users.OpenSubKey(profileSubProfilePath);
                    var subProfileKeyNames = subProfileKey?.GetSubKeyNames();

                    Logger.Instance.LogDebug(
                        "Sub Keys: " + string.Join(",", subProfileKeyNames ?? new string[0]));

                    if (subProfileKeyNames == null)
                        continue;

                    // Every subkey of the container is treated as one account entry, whatever
                    // values it holds.
                    foreach (var subProfileKeyName in subProfileKeyNames)
                    {
                        try
                        {
                            var regKeyPath =
                                $"HKEY_USERS\\{profileRegPath}\\{subProfileName}\\9375CFF0413111d3B88A00104B2A6676\\{subProfileKeyName}";

                            Logger.Instance.LogDebug(
                                $"Reading values from: {regKeyPath}");

                            // GetRegistryValue expects binary data. A string or missing value ends
                            // up as an empty string.
                            var email = GetRegistryValue(regKeyPath, @"Email");
                            Logger.Instance.LogDebug(
                                $"Reading key 'Email': {email}");

                            // Service Name is read before the Account Name fallback, so the filter
                            // below uses it whichever source supplied the email.
                            var emailServiceName = GetRegistryValue(regKeyPath, @"Service Name");
                            Logger.Instance.LogDebug(
                                $"Reading key 'Service Name': {emailServiceName}");

                            if (string.IsNullOrWhiteSpace(email))
                            {
                                // Account Name is used only when Email is empty or whitespace.
                                email = GetRegistryValue(regKeyPath, @"Account Name");
                                Logger.Instance.LogDebug(
                                    $"'Email' not found. Reading key 'Account Name': {email}");
                            }

                            // Keeps entries whose service name is empty or "MSEMS", even if the
                            // email is empty. Invalid addresses are filtered later by
                            // IsValidEmail.
                            if (string.IsNullOrWhiteSpace(emailServiceName) || emailServiceName.Equals("MSEMS"))
                            {
                                Logger.Instance.LogDebug($"Adding email to result: {email}");
                                profileItems.Add(new OsAccountEmail
                                {
                                    Email = email,
                                    EmailServiceName = emailServiceName
                                });
                            }
                            else
                            {
                                Logger.Instance.LogDebug("Email not found. Skipping.");
                            }
                        }
                        catch (Exception e)
                        {
                            // Both readers label their errors GetOutlookEmailAccount, so the log
                            // text does not tell which path failed.
                            Logger.Instance.Log(Logger.LogLevel.Error,
                                "GetOutlookEmailAccount:" + e.Message);
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.Instance.Log(Logger.LogLevel.Error,
                        "GetOutlookEmailAccount:" + e.Message);
                }
            }

            return profileItems;
        }

        /// <summary>
        /// Follows the same walk as the 2010 reader, but under Office\&lt;key
        /// name&gt;\Outlook\Profiles, where outlookVersion is the Office key name such as "16.0".
        /// If that key does not open, an empty list is returned.
        /// </summary>
        private static List<OsAccountEmail> GetOutlookEmailAccount(string sid, string outlookVersion, string logonName)
        {
            Logger.Instance.LogDebug("Outlook version is 2013 or later.");

            var profileRegPath = sid + @"\SOFTWARE\Microsoft\Office\" + outlookVersion +
                                 @"\Outlook\Profiles\";

            Logger.Instance.LogDebug("Opening registry sub key: HKEY_USERS\\" + profileRegPath);
            // This opens relative to HKEY_USERS, like the 2010 reader, and the later value reads
            // also use full "HKEY_USERS\" paths.
            using var profileKey = Registry.Users.OpenSubKey(profileRegPath);
            var profileItems = new List<OsAccountEmail>();

            if (profileKey == null)
            {
                Logger.Instance.LogDebug("Registry sub key is null. Skipping: HKEY_USERS\\" + profileRegPath);
                return profileItems;
            }

            // A profiles key with no subkeys returns the empty list without opening any account
            // container.
            var profileKeyNames = profileKey.GetSubKeyNames();

            if (profileKeyNames.Length == 0)
            {
                Logger.Instance.LogDebug("No profile found. Skipping: HKEY_USERS\\" + profileRegPath);
                return profileItems;
            }

            Logger.Instance.LogDebug("Profiles: " + string.Join(",", profileKeyNames));
            foreach (var subProfileName in profileKeyNames)
            {
                try
                {
                    // The same fixed container key name is used as in the 2010 reader. Only the
                    // parent path differs.
                    var profileSubProfilePath =
                        profileRegPath + @"\" + subProfileName +
                        @"\9375CFF0413111d3B88A00104B2A6676";

                    Logger.Instance.LogDebug("Opening Registry Sub Key: HKEY_USERS\\" + profileSubProfilePath);
                    using var subProfileKey = Registry.Users.OpenSubKey(profileSubProfilePath);
                    var subProfileKeyNames = subProfileKey?.GetSubKeyNames();

                    Logger.Instance.LogDebug("Sub Keys: " + string.Join(",", subProfileKeyNames ?? new string[0]));
                    if (subProfileKeyNames == null)
                        continue;

                    foreach (var subProfileKeyName in subProfileKeyNames)
                    {
                        try
                        {
                            var regKeyPath =
                                "HKEY_USERS\\" + profileRegPath + @"\" + subProfileName +
                                @"\9375CFF0413111d3B88A00104B2A6676\" + subProfileKeyName;

                            Logger.Instance.LogDebug("Reading values from: " + regKeyPath);

                            // Values here may be binary or string, so the type-checking reader is
                            // used.
                            var email = GetRegistryValueWithByteArrayCheck(regKeyPath, "Email");
                            Logger.Instance.LogDebug("Reading key 'Email': " + email);

                            var emailServiceName = GetRegistryValueWithByteArrayCheck(regKeyPath, "Service Name");
                            Logger.Instance.LogDebug("Reading key 'Service Name': " + emailServiceName);

                            // Account Name replaces Email only when Email is empty or whitespace
                            // after decoding.
                            if (string.IsNullOrWhiteSpace(email))
                            {
                                email = GetRegistryValueWithByteArrayCheck(regKeyPath, "Account Name");
                                Logger.Instance.LogDebug("'Email' not found. Reading Key 'Account Name': " + email);
                            }

                            // Entries that EmailHelper cannot turn into an address are dropped. On
                            // this path the service name does not filter anything.
                            var convertedEmail = EmailHelper.GetEmailAddress(email);

                            Logger.Instance.LogDebug("Email value converted to email format: " + convertedEmail);

                            // An address kept here still passes through IsValidEmail in
                            // SystemInformationOperation before it reaches the Emails list.
                            if (!string.IsNullOrWhiteSpace(convertedEmail))
                            {
                                Logger.Instance.LogDebug("Adding email to result: " + convertedEmail);
                                profileItems.Add(new OsAccountEmail
                                {
                                    Email = convertedEmail,
                                    EmailServiceName = emailServiceName
                                });
                            }
                            else
                            {
                                Logger.Instance.LogDebug("Email not found. Skipping.");
                            }
                        }
                        catch (Exception e)
                        {
                            Logger.Instance.Log(Logger.LogLevel.Error, "GetOutlookEmailAccount:" + e.Message);
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.Instance.Log(Logger.LogLevel.Error, "GetOutlookEmailAccount:" + e.Message);
                }
            }

            return profileItems;
        }

        /// <summary>
        /// Any failure, including a non-binary value, is logged at debug level and gives an empty
        /// string.
        /// </summary>
        private static string GetRegistryValue(string regPath, string regKey)
        {
            try
            {
                // A string-typed value makes this cast throw InvalidCastException, which is logged
                // below and gives an empty string.
                var rawRegValue = (byte[])Registry.GetValue(regPath, regKey, null);
                return BinaryHelper.GetString(rawRegValue);
            }
            catch (Exception e)
            {
                // Logged at debug level only, with the path and value name followed by the full
                // exception.
                Logger.Instance.Log(Logger.LogLevel.Debug,
                    $"Couldn't read from the registry. regPath: {regPath} regKey: {regKey}" +
                    Environment.NewLine + e);
            }

            return string.Empty;
        }

        /// <summary>
        /// Accepts binary and string values alike. A missing value gives an empty string, and
        /// binary data is read a second time before decoding.
        /// </summary>
        private static string GetRegistryValueWithByteArrayCheck(string regPath, string regKey)
        {
            try
            {
                var value = Registry.GetValue(regPath, regKey, null);

                // Both a missing key and a missing value give null here, so they cannot be told
                // apart in the result.
                if (value == null)
                {
                    return string.Empty;
                }

                // Only an exact byte[] takes the binary path. Other types, such as an int from a
                // DWORD value, go through ToString, so 1 gives "1".
                if (value.GetType() == typeof(byte[]))
                {
                    var rawRegValue = (byte[])Registry.GetValue(regPath, regKey, null);
                    return BinaryHelper.GetString(rawRegValue);
                }

                return value.ToString();
            }
            catch (Exception e)
            {
                Logger.Instance.Log(Logger.LogLevel.Debug,
                    $"Couldn't read from the registry. regPath: {regPath} regKey: {regKey}" +
                    Environment.NewLine + e);
            }

            return string.Empty;
        }
    }
}

/*
 * File-system helpers: one looks up a file's size, one checks write permission through a folder's
 * access rules, and one deletes a file, logging errors rather than throwing.
 */
using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using PhishingReporter.Extensions;
using Logger = PhishingReporter.Logging.Logger;
using Microsoft.Win32;

namespace PhishingReporter.Helper
{
    public static class FileHelper
    {
        public static long GetFileSize(string path)
        {
            // A missing path gives 0, the same result as an empty file.
            if (!File.Exists(path))
            {
                return 0;
            }

            // The size is read through the late-bound Scripting.FileSystemObject COM object via
            // dynamic, then cast to long.
            dynamic fileSystem = Activator.CreateInstance(Type.GetTypeFromProgID("Scripting.FileSystemObject"));            
            return (long)fileSystem.GetFile(path).size;
        }

        public static bool HasLogFolderWritePermission(string path)
        {
            bool allow = false;
            bool deny = false;
            try
            {
                // The rules include explicit and inherited entries, with identities given as SIDs;
                // a null security object leads to the false return below.
                AuthorizationRuleCollection rules = Directory.GetAccessControl(path)?.GetAccessRules(true, true, typeof(SecurityIdentifier));

                if (rules == null)
                {
                    return false;
                }

                foreach (FileSystemAccessRule rule in rules)
                {
                    // FileSystemRights.Write combines several write bits, so a rule counts only if
                    // it grants or denies all of them.
                    if ((FileSystemRights.Write & rule.FileSystemRights) != FileSystemRights.Write) continue;

                    switch (rule.AccessControlType)
                    {
                        case AccessControlType.Allow:
                            allow = true;
                            break;
                        case AccessControlType.Deny:
                            deny = true;
                            break;
                    }
                }

                // Any matching Deny overrides all Allow rules. Any other error, including a missing
                // folder, is logged and reported as no permission.
                return allow && !deny;
            }
            catch (PlatformNotSupportedException)
            {
                // Without Windows ACLs (Mono) the permission is tested by opening the file for
                // writing.
                try
                {
                    // OpenOrCreate creates the file if it is absent, and the empty using block
                    // closes it at once.
                    using (File.Open(path, FileMode.OpenOrCreate, FileAccess.Write, FileShare.ReadWrite)) { }
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                Logger.LogDebug("HasLogFolderWritePermission : " + e.ToString());
                return false;
            }
        }

        public static void DeleteFileIfExists(string fileFullPath)
        {
            // Null or blank paths and missing files are skipped without error; a failed delete is
            // logged and swallowed, so callers can't tell that it failed.
            if(!fileFullPath.IsNullOrWhitespace() 
                && File.Exists(fileFullPath))
            {
                try
                {
                    File.Delete(fileFullPath);
                }
                catch (Exception e)
                {
                    Logger.LogError("DeleteFileIfExists error - fileFullPath : " + fileFullPath + " ", e);
                }
            }
        }
    }
}

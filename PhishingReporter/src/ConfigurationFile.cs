/*
 * Locates App.config beside the running assembly and reports whether it exists. GetPath returns an
 * empty string when that folder is missing, so IsExists then returns false.
 */
using System.Reflection;
using System;
using System.IO;

namespace PhishingReporter
{
    public static class ConfigurationFile
    {
        public static bool IsExists()
        {
            return File.Exists(GetPath());
        }

        public static string GetPath()
        {
            string directory = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath);
            if (!Directory.Exists(directory))
            {
                return string.Empty;
            }

            return Path.Combine(directory, "App.config");
        }
    }
}

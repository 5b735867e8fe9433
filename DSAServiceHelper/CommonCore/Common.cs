using System;
using System.IO;
using System.Reflection;

namespace Intel.DSA.CommonCore
{
    public static class Common
    {
        public static Version DsaVersion { get; set; }

        public static string DsaVersionString { get; set; }

        /// <summary>
        /// A production build is one the entry assembly was built for as Release; any other
        /// configuration is a beta build.
        /// </summary>
        public static bool IsProdBuild()
        {
            var configuration = Assembly.GetEntryAssembly()?.GetCustomAttribute<AssemblyConfigurationAttribute>();
            return configuration?.Configuration == "Release";
        }

        /// <summary>
        /// .NET 8 counts as installed when the dotnet folder (DOTNET_ROOT, else Program Files\dotnet)
        /// holds an 8.x shared runtime.
        /// </summary>
        public static bool IsDotNet8Installed()
        {
            var dotnetDir = Environment.GetEnvironmentVariable("DOTNET_ROOT")
                ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "dotnet");
            var runtimeDir = Path.Combine(dotnetDir, "shared", "Microsoft.NETCore.App");
            return Directory.Exists(runtimeDir) && Directory.GetDirectories(runtimeDir, "8.*").Length > 0;
        }
    }
}

using System;
using System.IO;
using Intel.DSA.CommonCore.Interfaces;

namespace Intel.DSA.CommonCore.Controllers
{
    public class SettingsReadController : ISettingsRead
    {
        /// <summary>
        /// DSA's local logs live under ProgramData (as the environment names it) in Intel\DSA\Logs.
        /// </summary>
        public string GetDsaLocalLogDirectory()
        {
            var programData = Environment.GetEnvironmentVariable("ProgramData")
                ?? Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            return Path.Combine(programData, "Intel", "DSA", "Logs");
        }
    }
}

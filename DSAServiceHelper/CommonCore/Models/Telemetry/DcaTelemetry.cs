using System;
using System.IO;
using Intel.DSA.CommonCore.Controllers;

namespace Intel.DSA.CommonCore.Models.Telemetry
{
    /// <summary>
    /// Records telemetry events as lines of Telemetry.log in the DSA log folder.
    /// </summary>
    public class DcaTelemetry
    {
        private readonly string filePath = Path.Combine(new SettingsReadController().GetDsaLocalLogDirectory(), "Telemetry.log");

        public void Record(string eventName, string version, string data)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(filePath));
            File.AppendAllText(filePath, $"{DateTime.UtcNow:o}\t{eventName}\t{version}\t{data}{Environment.NewLine}");
        }
    }
}

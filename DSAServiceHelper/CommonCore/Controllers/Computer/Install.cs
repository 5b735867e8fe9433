/*
 * Downloads an update's installer into a temporary folder of its own, checks it against the
 * expected size and hash, and only then starts it. Start runs the steps in a fixed order:
 * download, size check, hash check through CheckHash, then launch. Nothing runs unless every check
 * passes. Size and hash failures are recorded through the telemetry controller and then rethrown
 * unchanged. The logger traces the download and the launch.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using Intel.DSA.CommonCore.Controllers.Telemetry;
using Intel.DSA.CommonCore.Interfaces;
using Intel.DSA.CommonCore.WcfModels;

namespace Intel.DSA.CommonCore.Controllers.Computer
{
    public class Install
    {
        private readonly ILogging logging;
        private readonly TelemetryController telemetry;

        public Install(ILogging logging, TelemetryController telemetry)
        {
            this.logging = logging;
            this.telemetry = telemetry;
        }

        /// <summary>
        /// Downloads the update's file to a temporary folder, checks its size and hash, and starts
        /// it with the install options. Returns the installer's process id; throws when there is no
        /// detail or a check fails.
        /// </summary>
        public int Start(int updateId, InstallDetail detail)
        {
            if (detail == null)
                throw new ArgumentNullException(nameof(detail), $"No install detail for update {updateId}");

            // Each update id gets its own folder, so update 42 uses <temp>\DSA\42. CreateDirectory
            // leaves an existing folder as it is.
            var folder = Path.Combine(Path.GetTempPath(), "DSA", updateId.ToString());
            Directory.CreateDirectory(folder);
            // Path.GetFileName keeps only the last part of the given name, so the file is always
            // saved inside that folder.
            var filePath = Path.Combine(folder, Path.GetFileName(detail.FileName));

            logging.TraceInformation($"Install: downloading {detail.FileUrl} to {filePath}", typeof(Install));
            using (var client = new WebClient())
            {
                // An existing file of the same name is overwritten. Download errors are thrown
                // before the try below, so they are not sent to telemetry.
                client.DownloadFile(detail.FileUrl, filePath);
            }

            try
            {
                var size = new FileInfo(filePath).Length;
                // The length must match exactly; any difference rejects the file before its hash
                // is read.
                if (size != detail.FileSize)
                    throw new InvalidDataException($"Size of {filePath} is {size}, expected {detail.FileSize}");

                // SHA-256 is checked when the service gives it, else SHA-1; a file with neither is refused.
                if (!string.IsNullOrEmpty(detail.FileHash))
                    CheckHash(filePath, SHA256.Create(), detail.FileHash);
                else if (!string.IsNullOrEmpty(detail.FileHashSha1))
                    CheckHash(filePath, SHA1.Create(), detail.FileHashSha1);
                else
                    throw new InvalidDataException($"No hash given for {filePath}");
            }
            catch (Exception e)
            {
                telemetry.RecordException(e, typeof(Install));
                // The bare throw keeps the original exception and its stack trace for the caller.
                throw;
            }

            // With UseShellExecute off, the file is started directly as an executable with its
            // folder as working directory. Null options become an empty argument string.
            var process = Process.Start(new ProcessStartInfo(filePath, detail.InstallOptions ?? string.Empty)
            {
                UseShellExecute = false,
                WorkingDirectory = folder,
            });
            logging.TraceInformation($"Install: started {filePath} {detail.InstallOptions}", typeof(Install));
            return process.Id;
        }

        private static void CheckHash(string filePath, HashAlgorithm algorithm, string expected)
        {
            string actual;
            // The using disposes the algorithm that was passed in, so each call needs a fresh
            // instance, as Start provides.
            using (algorithm)
            using (var stream = File.OpenRead(filePath))
            {
                // BitConverter writes bytes as "0A-FF-..."; dropping the hyphens gives "0AFF...".
                // The comparison ignores case, so lowercase expected hashes match too.
                actual = BitConverter.ToString(algorithm.ComputeHash(stream)).Replace("-", "");
            }

            if (!string.Equals(actual, expected, StringComparison.OrdinalIgnoreCase))
                throw new InvalidDataException($"Hash of {filePath} is {actual}, expected {expected}");
        }
    }
}

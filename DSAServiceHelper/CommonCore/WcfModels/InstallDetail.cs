/*
 * Describes one install for Install.Start: the download URL, the expected size, a SHA-256 or SHA-1
 * hash, and the installer's command-line options.
 */
namespace Intel.DSA.CommonCore.WcfModels
{
    public class InstallDetail
    {
        public string FileHash { get; set; }

        public string FileHashSha1 { get; set; }

        public string FileName { get; set; }

        public long FileSize { get; set; }

        public string FileUrl { get; set; }

        public string FirstHardwareId { get; set; }

        public bool FromIntegrationBridge { get; set; }

        public string InstallOptions { get; set; }
    }
}

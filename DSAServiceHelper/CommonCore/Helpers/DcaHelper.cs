/*
 * Builds the full path of DCA.exe inside its install folder beneath
 * CommonConstants.ProgramFilesDir.
 */
using System.IO;

namespace Intel.DSA.CommonCore.Helpers
{
    public static class DcaHelper
    {
        public static string DcaExecutablePath()
        {
            return Path.Combine(CommonConstants.ProgramFilesDir, @"Intel\Driver and Support Assistant\DCA", "DCA.exe");
        }
    }
}

using System;

namespace Intel.DSA.CommonCore
{
    public static class CommonConstants
    {
        /// <summary>
        /// The Program Files (x86) folder, as the environment names it.
        /// </summary>
        public static string ProgramFilesDir =>
            Environment.GetEnvironmentVariable("ProgramFiles(x86)")
            ?? Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
    }
}

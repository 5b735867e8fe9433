using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Intel.DSA.CommonCore.Helpers
{
    public static class InstallationHelpers
    {
        private const uint LOAD_LIBRARY_SEARCH_DEFAULT_DIRS = 0x00001000;

        [DllImport("kernel32", SetLastError = true)]
        private static extern bool SetDefaultDllDirectories(uint directoryFlags);

        /// <summary>
        /// Limits later DLL loads to the default directories (no PATH search). Returns null on
        /// success, else the exception that says why it failed.
        /// </summary>
        public static Exception SetDefaultDllDirectoriesToNonPathSearch()
        {
            try
            {
                if (!SetDefaultDllDirectories(LOAD_LIBRARY_SEARCH_DEFAULT_DIRS))
                    return new Win32Exception(Marshal.GetLastWin32Error());
                return null;
            }
            catch (Exception e)
            {
                return e;
            }
        }
    }
}

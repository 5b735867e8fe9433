/*
 * Gives the length in bytes of the file at a path.
 */
using System.IO;

namespace CyviNix.Helper
{
    public static class FileHelper
    {
        public static long GetFileSize(string path)
        {
            // A path with no file, including a directory, gives 0 instead of an exception.
            return File.Exists(path) ? new FileInfo(path).Length : 0;
        }
    }
}

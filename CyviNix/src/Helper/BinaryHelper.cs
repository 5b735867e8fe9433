using System.Text;

namespace CyviNix.Helper
{
    public static class BinaryHelper
    {
        /// <summary>
        /// Outlook profile strings are UTF-16LE and NUL-terminated; the text ends at the first NUL.
        /// </summary>
        public static string GetString(byte[] bytes)
        {
            var value = Encoding.Unicode.GetString(bytes);
            var end = value.IndexOf('\0');
            return end < 0 ? value : value.Substring(0, end);
        }
    }
}

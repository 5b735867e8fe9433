/*
 * Joins two URL segments with exactly one slash, recursively removing every trailing slash from
 * the first and every leading slash from the second.
 */
using PhishingReporter.Extensions;

namespace PhishingReporter.Helper
{
    public static class UrlCombine
    {
        public static string Combine(string path1, string path2)
        {
            // For example, "h/api//" and "/v1" give "h/api/v1"; a null argument throws.
            return RemoveLastSlash(path1) + @"/" + RemoveFirstSlash(path2);
        }

        private static string RemoveLastSlash(string path)
        {
            if (path.EndsWith("/"))
            {
                path = path.RemoveLastChar();
                path = RemoveLastSlash(path);
            }

            return path;
        }

        private static string RemoveFirstSlash(string path)
        {
            if (path.StartsWith("/"))
            {
                path = path.RemoveFirstChar();
                path = RemoveFirstSlash(path);
            }

            return path;
        }
    }
}

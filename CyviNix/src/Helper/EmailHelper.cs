using System.Text.RegularExpressions;

namespace CyviNix.Helper
{
    public static class EmailHelper
    {
        /// <summary>
        /// Returns the first e-mail address found in an Outlook profile value, for example
        /// "John Doe &lt;john@example.com&gt;" gives "john@example.com". Empty when there is none.
        /// </summary>
        public static string GetEmailAddress(string value)
        {
            if (string.IsNullOrWhiteSpace(value)) return string.Empty;
            var match = Regex.Match(value, @"[^\s<>""'()\[\]:;,@]+@[^\s<>""'()\[\]:;,@]+\.[^\s<>""'()\[\]:;,@]+");
            return match.Success ? match.Value : string.Empty;
        }
    }
}

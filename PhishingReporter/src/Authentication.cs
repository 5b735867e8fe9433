/*
 * Keeps one process-wide authentication token in a static, settable property.
 */
namespace PhishingReporter
{
    public static class Authentication
    {
        public static string AuthenticationToken { get; set; }
    }
}

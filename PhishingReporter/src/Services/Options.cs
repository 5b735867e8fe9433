using System.Net;

namespace PhishingReporter.Services
{
    /// <summary>
    /// Shared HTTP options for calls to the investigation backend.
    /// </summary>
    public static class Options
    {
        /// <summary>
        /// Returns the http request header as string
        /// </summary>
        /// <returns>Http header string</returns>
        public static WebHeaderCollection GetHttpHeaders()
        {
            // Each call builds a new collection, so a caller that changes it does not affect later
            // requests.
            return new WebHeaderCollection
            {
                {"Accept", "application/json"},
                {"X-IR-COMPANY-ID", AppSettings.CompanyId}
            };
        }
    }
}

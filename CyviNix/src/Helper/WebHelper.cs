using System.Configuration;
using System.Net;

namespace CyviNix.Helper
{
    public static class WebHelper
    {
        /// <summary>
        /// The headers the add-in sends its server, with the company id from this service's
        /// settings.
        /// </summary>
        public static WebHeaderCollection GetHttpHeaders()
        {
            return new WebHeaderCollection
            {
                {"Accept", "application/json"},
                {"X-IR-COMPANY-ID", ConfigurationManager.AppSettings["CompanyId"]}
            };
        }
    }
}

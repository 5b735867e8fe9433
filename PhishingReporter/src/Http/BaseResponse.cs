/*
 * Common response fields: status, message, locale and validation messages, where the list starts
 * empty instead of null.
 */
using System.Collections.Generic;

namespace PhishingReporter.Http
{
    public class BaseResponse
    {
        public string Status { get; set; }
        public string Message { get; set; }
        public string Locale { get; set; }
        public List<string> ValidationMessages { get; set; }

        public BaseResponse()
        {
            ValidationMessages = new List<string>();
        }
    }
}

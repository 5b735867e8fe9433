/*
 * Carries a REST call's outcome: a success flag, a message and validation messages, with the list
 * starting empty rather than null.
 */
using System.Collections.Generic;

namespace PhishingReporter.Services
{
    public class BaseRestServiceResult
    {
        public BaseRestServiceResult()
        {
            ValidationMessages = new List<string>();
        }

        public bool IsSuccess { get; set; }

        public string Message { get; set; }

        public List<string> ValidationMessages { get; set; }
    }
}

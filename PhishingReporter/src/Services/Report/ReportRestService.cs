using PhishingReporter.Http;
using PhishingReporter.Services.Report.Dto;
namespace PhishingReporter.Services.Report
{
    /// <summary>
    /// Client for the report endpoints of the investigation backend.
    /// </summary>
    public class ReportRestService
    {
        /// <summary>
        /// Create report and start investigation operation.
        /// </summary>
        /// <param name="request">Notify email request for notify operation</param>
        /// <param name="emailFileAsByteArray">Email file</param>
        /// <returns>Notify email resoponse</returns>
        public EmailReportResponse Create(NotifyEmailRequest request, byte[] emailFileAsByteArray)
        {
            // Sends the request together with the raw email bytes to the v2 notify endpoint.
            return RestHttpClient.Create().NotifyEmail<EmailReportResponse>(
                AppSettings.ApiUrl + "/notify/email/v2",
                Options.GetHttpHeaders(),
                request,
                emailFileAsByteArray
            );
        }

        /// <summary>
        /// Determines if delete email before analysis is active or not.
        /// </summary>
        /// <returns>Delete email before analysis result</returns>
        public bool IsDeleteEmailBeforeAnalysis()
        {
            // Calls the base API URL with no path and reads the JSON body as a boolean.
            return RestHttpClient.Create()
                .Get<bool>(AppSettings.ApiUrl,
                    Options.GetHttpHeaders());
        }
    }
}

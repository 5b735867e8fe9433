/*
 * Reply type for email reports; adds nothing to BaseResponse.
 */
using PhishingReporter.Http;

namespace PhishingReporter.Services.Report.Dto
{
    public class EmailReportResponse : BaseResponse
    {
    }
}

/*
 * Reply type for user registration; adds nothing to BaseResponse.
 */
using PhishingReporter.Http;

namespace PhishingReporter.Services.Investigation.Dto
{
    public class InvestigationUserResponse : BaseResponse
    {
    }
}

/*
 * Base request carrying the company id that JsonBuilder serializes.
 */
namespace PhishingReporter.Http
{
    public class BaseRequest
    {
        public string CompanyId { get; set; }
    }
}

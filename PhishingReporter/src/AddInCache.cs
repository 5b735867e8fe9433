/*
 * Holds the report's email, investigation id and a stopped flag.
 */
namespace PhishingReporter
{
    public class AddInCache
    {
        public string Email { get; set; }
        public string InvestigationId { get; set; }
        public bool IsStopped { get; set; }
    }
}

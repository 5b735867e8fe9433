/*
 * One body filter of an investigation: a URL, a keyword or a regex.
 */
namespace PhishingReporter.Dto
{
    public class InvestigationBodyDto
    {
        public string Url { get; set; }
        public string Keyword { get; set; }
        public string Regex { get; set; }
    }
}

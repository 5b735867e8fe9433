/*
 * Process-wide list shared through a static property; the setter can replace the whole list.
 */
using System.Collections.Generic;

namespace PhishingReporter.Helper
{
    public static class InvestigationHelper
    {
        public static List<string> RunningInvestigationList { get; set; } = new List<string>();
    }
}

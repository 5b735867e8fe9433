/*
 * Base for filter searches: Search takes a mail and a list of filters of type T and returns the
 * matched investigation filter tags.
 */
using Microsoft.Office.Interop.Outlook;
using PhishingReporter.Dto;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace PhishingReporter.Modules.Search
{
    [ComVisible(false)]
    public abstract class SearchProcessor<T>
    {
        protected MailItem Mail;
        protected List<T> Filters;
        public abstract List<InvestigationFilterTag> Search(MailItem mail, List<T> filters);
    }
}

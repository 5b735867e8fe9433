/*
 * Checks an Outlook message body against a list of body filters and returns one tag per hit.
 * Search stores the mail and filters in the shared Mail and Filters state, runs the URL, keyword
 * and regex checks in that order, and concatenates their tags, so the three private checks rely on
 * Search having set that state first. Each check returns early when the filter list is empty, when
 * no filter sets its field, or when the body is empty. URL and keyword checks are case-insensitive
 * substring tests on the raw and the HTML-decoded body, while the regex check counts pattern
 * matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Web;
using Microsoft.Office.Interop.Outlook;
using PhishingReporter.Dto;
using PhishingReporter.Logging;

namespace PhishingReporter.Modules.Search.Body
{
    [ComVisible(false)]
    public class BodySearchProcessor : SearchProcessor<InvestigationBodyDto>
    {
        public override List<InvestigationFilterTag> Search(MailItem mail, List<InvestigationBodyDto> filters)
        {
            Mail = mail;
            Filters = filters;

            List<InvestigationFilterTag> result = new List<InvestigationFilterTag>();

            // A null mail yields an empty list before any check touches Mail.Body.
            if (Mail == null)
            {
                return result;
            }

            List<InvestigationFilterTag> urls = GetUrlEqualResult();
            if (urls.Count > 0)
            {
                result.AddRange(urls);
            }

            List<InvestigationFilterTag> keywords = GetKeywordEqualResult();
            if (keywords.Count > 0)
            {
                result.AddRange(keywords);
            }

            List<InvestigationFilterTag> regexes = GetRegexEqualResult();
            if (regexes.Count > 0)
            {
                result.AddRange(regexes);
            }

            return result;
        }

        private List<InvestigationFilterTag> GetUrlEqualResult()
        {
            List<InvestigationFilterTag> result = new List<InvestigationFilterTag>();

            if (Filters.Count <= 0)
            {
                return result;
            }

            // Only null URLs are caught here. Blank URLs still reach the loop, where ContainsUrl
            // rejects them.
            if (Filters.All(p => p.Url == null))
            {
                return result;
            }

            if (string.IsNullOrEmpty(Mail.Body))
            {
                return result;
            }

            foreach (var filter in Filters)
            {
                // Each matching filter adds its own BodyUrl tag, so two filters that both occur in
                // the body add two tags.
                if (ContainsUrl(Mail.Body, filter.Url))
                {
                    result.Add(InvestigationFilterTag.BodyUrl);
                }
            }

            return result;
        }

        /// <summary>
        /// Matches when the trimmed URL occurs in the raw content or, after HTML-decoding both,
        /// in the decoded content, so "&amp;amp;" in a filter can match "&amp;" in the body.
        /// Comparison uses the current culture, ignoring case.
        /// </summary>
        private static bool ContainsUrl(string content, string url)
        {
            // A null or whitespace-only URL never matches, and neither does a null body.
            if (string.IsNullOrWhiteSpace(url) || content == null)
            {
                return false;
            }

            try
            {
                if (content.IndexOf(url.Trim(), StringComparison.CurrentCultureIgnoreCase) > -1 || HttpUtility.HtmlDecode(content).IndexOf(HttpUtility.HtmlDecode(url.Trim()), StringComparison.CurrentCultureIgnoreCase) > -1)
                {
                    return true;
                }
                return false;
            }
            catch (System.Exception ex)
            {
                // A failure while searching or decoding is logged and counts as no match.
                Logger.LogDebug("IsFindUrl : " + ex);
            }

            return false;
        }

        private List<InvestigationFilterTag> GetKeywordEqualResult()
        {
            List<InvestigationFilterTag> result = new List<InvestigationFilterTag>();

            if (Filters.Count <= 0)
            {
                return result;
            }

            if (Filters.All(p => p.Keyword == null))
            {
                return result;
            }

            if (string.IsNullOrEmpty(Mail.Body))
            {
                return result;
            }

            foreach (var filter in Filters)
            {
                if (!string.IsNullOrWhiteSpace(filter.Keyword))
                {
                    // The logged Match value reflects only the raw-body test. A keyword found only
                    // after HTML decoding is still tagged, even though this log line reports
                    // False.
                    Logger.LogDebug("Body-Keyword | Subject : | " + Mail.Subject + " | Filter : | " + filter.Keyword.Trim() + " Real : | <Mail Body Omitted> | Match : " + (Mail.Body.IndexOf(filter.Keyword.Trim(), StringComparison.CurrentCultureIgnoreCase) > -1));
                    // Matches on either the raw body or the HTML-decoded body, the same way as
                    // ContainsUrl.
                    if (Mail.Body.IndexOf(filter.Keyword.Trim(), StringComparison.CurrentCultureIgnoreCase) > -1 || HttpUtility.HtmlDecode(Mail.Body).IndexOf(HttpUtility.HtmlDecode(filter.Keyword.Trim()), StringComparison.CurrentCultureIgnoreCase) > -1)
                    {
                        // As with URLs, every matching filter adds a separate BodyKeyword tag.
                        result.Add(InvestigationFilterTag.BodyKeyword);
                    }
                }
            }

            return result;
        }

        private List<InvestigationFilterTag> GetRegexEqualResult()
        {
            List<InvestigationFilterTag> result = new List<InvestigationFilterTag>();

            if (Filters.Count <= 0)
            {
                return result;
            }

            if (Filters.All(p => p.Regex == null))
            {
                return result;
            }

            if (string.IsNullOrEmpty(Mail.Body))
            {
                return result;
            }

            foreach (var filter in Filters)
            {
                var regex = filter.Regex;
                if (!string.IsNullOrWhiteSpace(regex))
                {
                    // The trimmed pattern is compiled again for each filter on every call.
                    // IgnoreCase makes letters case-insensitive, and Multiline lets ^ and $ match
                    // at each line break. A pattern that fails to parse throws from this
                    // constructor, and nothing in this method catches it.
                    var regexSearch = new Regex(regex.Trim(), RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled);
                    Logger.LogDebug("Body-Regex | Subject : | " + Mail.Subject + " | Filter : | " + filter.Regex.Trim() + " Real : | <Mail Body Omitted> | Match : " + (regexSearch.Matches(Mail.Body).Count > 0));
                    // Tags are added per match, not per filter: a pattern that matches three times
                    // in the body adds three BodyRegex tags.
                    foreach (object unused in regexSearch.Matches(Mail.Body))
                    {
                        result.Add(InvestigationFilterTag.BodyRegex);
                    }
                }
            }

            return result;
        }
    }
}

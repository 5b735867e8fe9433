/*
 * Checks a message's headers and recipients against header filters and returns tags for the kinds
 * of hit found. Search stores the mail and filters in the shared Mail and Filters state, then runs
 * seven checks in a fixed order: sender IP, subject, From, To, Cc, Bcc and sender name,
 * concatenating their tags. Address checks read header values through
 * GetMailHeaderElementListByType, which reduces them to bare addresses with
 * GetSanitizedHeaderElements. When the headers yield no match, these checks fall back to Outlook's
 * recipient list, or to a regex over the full header text for the IP. The IP, subject and From
 * checks stop at their first hit, while To, Cc, Bcc and sender name add a tag for every matching
 * pair.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using Microsoft.Office.Interop.Outlook;
using PhishingReporter.Dto;
using PhishingReporter.Extensions;
using PhishingReporter.Logging;

namespace PhishingReporter.Modules.Search.Header
{
    [ComVisible(false)]
    public class HeaderSearchProcessor : SearchProcessor<InvestigationHeaderDto>
    {
        public override List<InvestigationFilterTag> Search(MailItem mail, List<InvestigationHeaderDto> filters)
        {
            Mail = mail;
            Filters = filters;

            List<InvestigationFilterTag> result = new List<InvestigationFilterTag>();

            // A null mail returns no tags, and every check below assumes Mail is set.
            if (Mail == null)
            {
                return result;
            }

            // The order of these calls fixes the order of tags in the returned list.
            List<InvestigationFilterTag> ip = GetSenderIpEqualResult();
            if (ip.Count > 0)
            {
                result.AddRange(ip);
            }

            List<InvestigationFilterTag> subject = GetSubjectEqualResult();
            if (subject.Count > 0)
            {
                result.AddRange(subject);
            }

            List<InvestigationFilterTag> from = GetFromEqualResult();
            if (from.Count > 0)
            {
                result.AddRange(from);
            }

            List<InvestigationFilterTag> to = GetToEqualResult();
            if (to.Count > 0)
            {
                result.AddRange(to);
            }

            List<InvestigationFilterTag> cc = GetCcEqualResult();
            if (cc.Count > 0)
            {
                result.AddRange(cc);
            }

            List<InvestigationFilterTag> bcc = GetBccEqualResult();
            if (bcc.Count > 0)
            {
                result.AddRange(bcc);
            }

            List<InvestigationFilterTag> senderName = GetSenderNameEqualResult();
            if (senderName.Count > 0)
            {
                result.AddRange(senderName);
            }

            return result;
        }

        private List<InvestigationFilterTag> GetSenderIpEqualResult()
        {
            List<InvestigationFilterTag> result = new List<InvestigationFilterTag>();

            if (Filters.Count <= 0)
            {
                return result;
            }

            if (Filters.All(p => p.Ip == null))
            {
                return result;
            }

            foreach (var filter in Filters)
            {
                IEnumerable<string> headerIps = GetMailHeaderElementListByType(Mail, InvestigationFilterTag.HeaderIp);

                // With no X-Sender-IP header, the IPs are pulled from the whole header string by
                // ExtractSenderIpList. The first extracted value equal to the filter's Ip,
                // ignoring case, returns immediately, so this check yields at most one HeaderIp
                // tag.
                if (!headerIps.Any())
                {
                    foreach (Match match in MailItemExtensions.ExtractSenderIpList(Mail.HeaderString()))
                    {
                        bool isEqual = string.Equals(match.Value, filter.Ip, StringComparison.InvariantCultureIgnoreCase);
                        Logger.LogDebug("1 - Header-Sender-IP | Subject : | " + Mail.Subject + " | Filter : | " + filter.Ip + " Real : | " + match.Value + " | Match : " + isEqual);
                        if (isEqual)
                        {
                            result.Add(InvestigationFilterTag.HeaderIp);
                            return result;
                        }
                    }
                }

                // X-Sender-IP values are compared unchanged, without sanitizing. The first equal
                // value ends the whole check, not just this filter's loop.
                foreach (string elem in headerIps)
                {
                    Logger.LogDebug("2 - Header-Sender-IP | Subject : | " + Mail.Subject + " | Filter : | " + filter.Ip + " Real : | " + elem + " | Match : " + string.Equals(elem, filter.Ip, StringComparison.InvariantCultureIgnoreCase));
                    if (string.Equals(elem, filter.Ip, StringComparison.InvariantCultureIgnoreCase))
                    {
                        Logger.LogDebug("Burası StringComparison.InvariantCultureIgnoreCase");
                        result.Add(InvestigationFilterTag.HeaderIp);
                        return result;
                    }
                }
            }

            return result;
        }

        private List<InvestigationFilterTag> GetSubjectEqualResult()
        {
            List<InvestigationFilterTag> result = new List<InvestigationFilterTag>();

            if (Filters.Count <= 0)
            {
                return result;
            }

            if (Filters.All(p => p.Subject == null))
            {
                return result;
            }

            // Any exception from reading Mail.Subject is logged and ends the check with no tags.
            try
            {
                if (string.IsNullOrEmpty(Mail.Subject))
                {
                    return result;
                }
            }
            catch (System.Exception ex)
            {
                Logger.LogDebug("IsSubjectEqual : " + ex);
                return result;
            }

            foreach (var filter in Filters)
            {
                // This is a substring test, not equality: a filter "invoice" matches the subject
                // "Your Invoice #12". The first matching filter returns, so at most one
                // HeaderSubject tag is produced.
                if ((!filter.Subject.IsNullOrWhitespace() && !Mail.Subject.IsNullOrWhitespace()) && (Mail.Subject.IndexOf(filter.Subject, StringComparison.InvariantCultureIgnoreCase) > -1))
                {
                    result.Add(InvestigationFilterTag.HeaderSubject);
                    return result;
                }
            }

            return result;
        }

        private List<InvestigationFilterTag> GetFromEqualResult()
        {
            List<InvestigationFilterTag> result = new List<InvestigationFilterTag>();

            if (Filters.Count <= 0)
            {
                return result;
            }

            if (Filters.All(p => p.From == null))
            {
                return result;
            }

            foreach (var filter in Filters)
            {
                // Header From addresses must equal a filter's From as a whole string, ignoring
                // case. The first equal pair returns a single HeaderFrom tag.
                IEnumerable<string> headerFroms = GetMailHeaderElementListByType(Mail, InvestigationFilterTag.HeaderFrom);
                foreach (var headerFrom in headerFroms)
                {
                    if (string.Equals(headerFrom, filter.From, StringComparison.InvariantCultureIgnoreCase))
                    {
                        result.Add(InvestigationFilterTag.HeaderFrom);
                        return result;
                    }
                }
            }

            // Reached only when no header From matched. The recipient list is fetched once, and
            // only its From entries are compared with each filter.
            IEnumerable<EmailRecipient> recipients = Mail.GetRecipients(true);
            foreach (var filter in Filters)
            {
                foreach (var recipient in recipients)
                {
                    if ((recipient.RecipientType == RecipientType.From) && string.Equals(recipient.Email, filter.From, StringComparison.InvariantCultureIgnoreCase))
                    {
                        result.Add(InvestigationFilterTag.HeaderFrom);
                        return result;
                    }
                }
            }

            return result;
        }

        private List<InvestigationFilterTag> GetToEqualResult()
        {
            List<InvestigationFilterTag> result = new List<InvestigationFilterTag>();

            if (Filters.Count <= 0)
            {
                return result;
            }

            if (Filters.All(p => p.To == null))
            {
                return result;
            }

            foreach (var filter in Filters)
            {
                // Unlike From, every equal header/filter pair adds a HeaderTo tag, so an address
                // matched by two filters yields two tags.
                IEnumerable<string> headerTos = GetMailHeaderElementListByType(Mail, InvestigationFilterTag.HeaderTo);
                foreach (var headerTo in headerTos)
                {
                    if (string.Equals(headerTo, filter.To, StringComparison.InvariantCultureIgnoreCase))
                    {
                        result.Add(InvestigationFilterTag.HeaderTo);
                    }
                }
            }

            // The recipient list is consulted only when the header pass found nothing, so tags
            // from the two sources are never mixed.
            if (result.Count == 0)
            {
                IEnumerable<EmailRecipient> recipients = Mail.GetRecipients(false);
                foreach (var filter in Filters)
                {
                    foreach (var recipient in recipients)
                    {
                        if ((recipient.RecipientType == RecipientType.To) && string.Equals(recipient.Email, filter.To, StringComparison.InvariantCultureIgnoreCase))
                        {
                            result.Add(InvestigationFilterTag.HeaderTo);
                        }
                    }
                }
            }
            return result;
        }

        private List<InvestigationFilterTag> GetCcEqualResult()
        {
            List<InvestigationFilterTag> result = new List<InvestigationFilterTag>();

            if (Filters.Count <= 0)
            {
                return result;
            }

            if (Filters.All(p => p.Cc == null))
            {
                return result;
            }

            foreach (var filter in Filters)
            {
                // Cc uses the same two-pass scheme as To: header values first, with a per-pair tag
                // for each equal value.
                IEnumerable<string> headerCcs = GetMailHeaderElementListByType(Mail, InvestigationFilterTag.HeaderCc);
                foreach (var headerCc in headerCcs)
                {
                    if (string.Equals(headerCc, filter.Cc, StringComparison.InvariantCultureIgnoreCase))
                    {
                        result.Add(InvestigationFilterTag.HeaderCc);
                    }
                }
            }

            // The recipient fallback for Cc runs only when the header pass produced no tag.
            if (result.Count == 0)
            {
                IEnumerable<EmailRecipient> recipients = Mail.GetRecipients(false);
                foreach (var filter in Filters)
                {
                    foreach (var recipient in recipients)
                    {
                        if ((recipient.RecipientType == RecipientType.Cc) && string.Equals(recipient.Email, filter.Cc, StringComparison.InvariantCultureIgnoreCase))
                        {
                            result.Add(InvestigationFilterTag.HeaderCc);
                        }
                    }
                }
            }
            return result;
        }

        private List<InvestigationFilterTag> GetBccEqualResult()
        {
            List<InvestigationFilterTag> result = new List<InvestigationFilterTag>();

            if (Filters.Count <= 0)
            {
                return result;
            }

            if (Filters.All(p => p.Bcc == null))
            {
                return result;
            }

            foreach (var filter in Filters)
            {
                // Bcc follows the same pattern as To and Cc, with the recipient fallback used only
                // when no header value matched.
                IEnumerable<string> headerBccs = GetMailHeaderElementListByType(Mail, InvestigationFilterTag.HeaderBcc);
                foreach (var headerBcc in headerBccs)
                {
                    if (string.Equals(headerBcc, filter.Bcc, StringComparison.InvariantCultureIgnoreCase))
                    {
                        result.Add(InvestigationFilterTag.HeaderBcc);
                    }
                }
            }

            if (result.Count == 0)
            {
                IEnumerable<EmailRecipient> recipients = Mail.GetRecipients(false);
                foreach (var filter in Filters)
                {
                    foreach (var recipient in recipients)
                    {
                        if ((recipient.RecipientType == RecipientType.Bcc) && string.Equals(recipient.Email, filter.Bcc, StringComparison.InvariantCultureIgnoreCase))
                        {
                            result.Add(InvestigationFilterTag.HeaderBcc);
                        }
                    }
                }
            }
            return result;
        }

        private List<InvestigationFilterTag> GetSenderNameEqualResult()
        {
            List<InvestigationFilterTag> result = new List<InvestigationFilterTag>();

            if (Filters.Count <= 0)
            {
                return result;
            }

            if (Filters.All(p => p.SenderName == null))
            {
                return result;
            }

            // Any exception from reading Mail.SenderName is logged and ends the check with no
            // tags.
            try
            {
                if (string.IsNullOrEmpty(Mail.SenderName))
                {
                    return result;
                }
            }
            catch (System.Exception ex)
            {
                Logger.LogDebug("IsSenderNameEqual : " + ex);
                return result;
            }

            foreach (var filter in Filters)
            {
                // Every filter whose SenderName occurs in the mail's sender name, ignoring case,
                // adds a tag. Null filter values are skipped, but an empty string occurs in any
                // name and therefore matches.
                if (filter.SenderName != null && (Mail.SenderName != null && Mail.SenderName.IndexOf(filter.SenderName, StringComparison.InvariantCultureIgnoreCase) > -1))
                {
                    result.Add(InvestigationFilterTag.HeaderSenderName);
                }
            }

            return result;
        }

        /// <summary>
        /// Maps a filter tag to its header name. From, To, Cc and Bcc values are reduced to bare
        /// addresses, X-Sender-IP values are returned as stored, and any other tag gives an empty
        /// list.
        /// </summary>
        private static IEnumerable<string> GetMailHeaderElementListByType(MailItem mailItem, InvestigationFilterTag filterTag)
        {
            List<string> result = new List<string>();
            switch (filterTag)
            {
                case InvestigationFilterTag.HeaderBcc:
                    result = GetSanitizedHeaderElements(mailItem.GetHeadersByType("Bcc"));
                    break;
                case InvestigationFilterTag.HeaderFrom:
                    result = GetSanitizedHeaderElements(mailItem.GetHeadersByType("From"));
                    break;
                case InvestigationFilterTag.HeaderTo:
                    result = GetSanitizedHeaderElements(mailItem.GetHeadersByType("To"));
                    break;
                case InvestigationFilterTag.HeaderCc:
                    result = GetSanitizedHeaderElements(mailItem.GetHeadersByType("Cc"));
                    break;
                case InvestigationFilterTag.HeaderIp:
                    result = mailItem.GetHeadersByType("X-Sender-IP").ToList();
                    break;
            }

            return result;
        }

        public static List<string> GetSanitizedHeaderElements(IEnumerable<string> elements)
        {
            List<string> output = new List<string>();

            foreach (string element in elements)
            {
                string[] items = element.Split(',');

                foreach (string item in items)
                {
                    string address = "";

                    // Both brackets only need to appear somewhere in the piece. If a '>' comes
                    // before any '<', the loop stops there and adds an empty string.
                    if (item.Contains('<') && item.Contains('>'))
                    {
                        bool isInsideBrackets = false;

                        foreach (var character in item)
                        {
                            if (character == '<')
                            {
                                isInsideBrackets = true;
                                continue;
                            }

                            if (character == '>')
                            {
                                address = SanitizeContent(address);
                                output.Add(address.Trim());
                                // Only the first bracketed address in a piece is kept, and the
                                // rest of the piece is ignored.
                                break;
                            }

                            if (isInsideBrackets)
                            {
                                address += character;
                            }
                        }
                    }
                    else
                    {
                        output.Add(SanitizeContent(item.Trim()));
                    }
                }
            }

            return output;
        }

        /// <summary>
        /// Turns tabs, line breaks, double quotes, backslashes and "%20" into spaces, and removes
        /// apostrophes and slashes. "\r\n" is replaced before the single '\r' and '\n', so a
        /// Windows line break becomes one space rather than two.
        /// </summary>
        private static string SanitizeContent(string content)
        {
            content = content
                .Replace('\t', ' ')
                .Replace("\r\n", " ")
                .Replace('"', ' ')
                .Replace('\\', ' ')
                .Replace('\r', ' ')
                .Replace('\n', ' ')
                .Replace("'", "")
                .Replace("%20", " ")
                .Replace("/", "");

            return content;
        }
    }
}

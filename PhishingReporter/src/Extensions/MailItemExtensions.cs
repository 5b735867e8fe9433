using Microsoft.Office.Interop.Outlook;
using PhishingReporter.Dto;
using PhishingReporter.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace PhishingReporter.Extensions
{
    public static class MailItemExtensions
    {
        /// <summary>
        /// MAPI property tag of the raw transport message headers.
        /// </summary>
        private const string PR_TRANSPORT_MESSAGE_HEADERS = "http://schemas.microsoft.com/mapi/proptag/0x007D001E";

        /// <summary>
        /// MAPI property tag of a recipient's SMTP address.
        /// </summary>
        private const string PR_SMTP_ADDRESS = "http://schemas.microsoft.com/mapi/proptag/0x39FE001E";

        private static readonly Regex IpRegex = new Regex(@"\b(?:(?:25[0-5]|2[0-4]\d|1?\d?\d)\.){3}(?:25[0-5]|2[0-4]\d|1?\d?\d)\b");

        /// <summary>
        /// The raw header block; empty when the mail has none (for example an unsent item).
        /// </summary>
        public static string HeaderString(this MailItem mail)
        {
            try
            {
                return Convert.ToString(mail.PropertyAccessor.GetProperty(PR_TRANSPORT_MESSAGE_HEADERS)) ?? string.Empty;
            }
            catch (System.Exception e)
            {
                Logger.LogDebug("HeaderString : " + e.ToString());
                return string.Empty;
            }
        }

        /// <summary>
        /// Header values by name, names compared ignoring case, in header order. Folded lines are
        /// joined to the header they continue.
        /// </summary>
        public static ILookup<string, string> GetHeaderLookupList(this MailItem mail)
        {
            var headers = new List<KeyValuePair<string, string>>();
            foreach (var line in Regex.Split(mail.HeaderString(), "\r?\n"))
            {
                if ((line.StartsWith(" ") || line.StartsWith("\t")) && headers.Count > 0)
                {
                    var last = headers[headers.Count - 1];
                    headers[headers.Count - 1] = new KeyValuePair<string, string>(last.Key, last.Value + " " + line.Trim());
                    continue;
                }

                var colon = line.IndexOf(':');
                if (colon > 0)
                {
                    headers.Add(new KeyValuePair<string, string>(line.Substring(0, colon).Trim(), line.Substring(colon + 1).Trim()));
                }
            }

            return headers.ToLookup(h => h.Key, h => h.Value, StringComparer.OrdinalIgnoreCase);
        }

        public static IEnumerable<string> GetHeadersByType(this MailItem mail, string headerName)
        {
            return mail.GetHeaderLookupList()[headerName];
        }

        /// <summary>
        /// Every IPv4 address in the header text, in order of appearance.
        /// </summary>
        public static MatchCollection ExtractSenderIpList(string headers)
        {
            return IpRegex.Matches(headers ?? string.Empty);
        }

        /// <summary>
        /// The X-Sender-IP header when there is one, otherwise the first address in the headers;
        /// empty when there is none.
        /// </summary>
        public static string GetSenderIp(this MailItem mail)
        {
            var senderIp = mail.GetHeadersByType("X-Sender-IP").FirstOrDefault(ip => !ip.IsNullOrWhitespace());
            if (senderIp != null)
            {
                return senderIp.Trim('[', ']', ' ');
            }

            var matches = ExtractSenderIpList(mail.HeaderString());
            return matches.Count > 0 ? matches[0].Value : string.Empty;
        }

        /// <summary>
        /// The sender's SMTP address, resolved through its address entry (Exchange user, contact or
        /// plain address); the From header when the mail has no sender entry.
        /// </summary>
        public static string GetFromAddress(this MailItem mail)
        {
            var sender = mail.Sender;
            if (sender != null)
            {
                return GetSmtpAddress(sender);
            }

            var from = mail.GetHeadersByType("From").FirstOrDefault();
            if (from == null)
            {
                return null;
            }

            var match = Regex.Match(from, "<([^>]*)>");
            return match.Success ? match.Groups[1].Value.Trim() : from.Trim();
        }

        /// <summary>
        /// The mail's recipients with their SMTP addresses and types, led by the sender when
        /// includeFrom is set.
        /// </summary>
        public static List<EmailRecipient> GetRecipients(this MailItem mail, bool includeFrom)
        {
            var result = new List<EmailRecipient>();
            if (includeFrom)
            {
                result.Add(new EmailRecipient { Name = mail.SenderName, Email = mail.GetFromAddress(), RecipientType = RecipientType.From });
            }

            var recipients = mail.Recipients;
            for (int i = 1; i <= recipients.Count; i++)
            {
                var recipient = recipients[i];
                result.Add(new EmailRecipient { Name = recipient.Name, Email = GetSmtpAddress(recipient), RecipientType = (RecipientType)recipient.Type });
            }

            return result;
        }

        private static string GetSmtpAddress(Recipient recipient)
        {
            try
            {
                string smtpAddress = recipient.PropertyAccessor.GetProperty(PR_SMTP_ADDRESS);
                if (!smtpAddress.IsNullOrWhitespace())
                {
                    return smtpAddress;
                }
            }
            catch (System.Exception e)
            {
                Logger.LogDebug("GetSmtpAddress : " + e.ToString());
            }

            return recipient.AddressEntry != null ? GetSmtpAddress(recipient.AddressEntry) : recipient.Address;
        }

        private static string GetSmtpAddress(AddressEntry addressEntry)
        {
            switch (addressEntry.AddressEntryUserType)
            {
                case OlAddressEntryUserType.olExchangeUserAddressEntry:
                case OlAddressEntryUserType.olExchangeRemoteUserAddressEntry:
                    var exchangeUser = addressEntry.GetExchangeUser();
                    if (exchangeUser != null)
                    {
                        return exchangeUser.PrimarySmtpAddress;
                    }
                    break;
                case OlAddressEntryUserType.olOutlookContactAddressEntry:
                    var contact = addressEntry.GetContact();
                    if (contact != null)
                    {
                        return contact.Email1Address;
                    }
                    break;
            }

            return addressEntry.Address;
        }
    }
}

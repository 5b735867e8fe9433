/*
 * Picks one email address for an Outlook account by trying sources in a fixed order. It returns
 * the first nonblank candidate that matches the email pattern: the Exchange user's primary SMTP
 * address, then the account's SMTP address, then its display name, then the current user's
 * address. It returns null if the account is null or no candidate passes.
 */
using Microsoft.Office.Interop.Outlook;

namespace PhishingReporter.Extensions
{
    public static class AccountExtensions
    {
        public static string EmailAddress(this Account account)
        {
            if (account == null)
            {
                return null;
            }

            if (account?.CurrentUser?.AddressEntry != null)
            {
                // GetExchangeUser gives null for non-Exchange address entries, and the next check
                // tests for that.
                ExchangeUser exchangeUser = account.CurrentUser.AddressEntry.GetExchangeUser();

                if (exchangeUser != null
                    && !exchangeUser.PrimarySmtpAddress.IsNullOrWhitespace()
                    && exchangeUser.PrimarySmtpAddress.IsValidEmail())
                {
                    return exchangeUser.PrimarySmtpAddress;
                }
            }

            if (!string.IsNullOrWhiteSpace(account.SmtpAddress) //Desktop
                && account.SmtpAddress.IsValidEmail())
            {
                return account.SmtpAddress;
            }

            if (!string.IsNullOrWhiteSpace(account.DisplayName) && //web
                account.DisplayName.IsValidEmail())
            {
                return account.DisplayName;
            }

            // CurrentUser can still be null here, because the block above only read it through
            // null-conditionals.
            if (account.CurrentUser == null)
            {
                return null;
            }

            if (!string.IsNullOrWhiteSpace(account.CurrentUser.Address)
                && account.CurrentUser.Address.IsValidEmail())
            {
                return account.CurrentUser.Address;
            }

            return null;
        }
    }
}

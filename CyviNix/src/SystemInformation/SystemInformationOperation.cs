/*
 * Builds the full SystemInformation report. OS accounts are fetched once and reused both as the
 * account list and as the source of the deduplicated email list.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net.Mail;

namespace CyviNix.SystemInformation
{
    public class SystemInformationOperation
    {
        public SystemInformation GetInformation()
        {
            var osAccounts = OsAccountsInformationOperation.GetOsAccounts();
            
            return new SystemInformation
            {
                HostName = Environment.MachineName,
                CompanyId = ConfigurationManager.AppSettings["CompanyId"],
                OperatingSystemInformation = OperatingSystemOperation.GetInformation(),
                AddInInformation = AddInInformationOperation.GetInformation(),
                OsAccounts = osAccounts,
                Emails = EmailList(osAccounts)
            };
        }

        private List<string> EmailList(List<OsAccount> osAccounts)
        {
            return osAccounts.SelectMany(account => 
                account.Emails.Select(e => e.Email).Where(IsValidEmail))
                .Distinct().ToList();
        }

        private bool IsValidEmail(string email)
        {
            try
            {
                var addr = new MailAddress(email);
                return addr.Address == email;
            }
            catch
            {
                return false;
            }
        }
    }
}

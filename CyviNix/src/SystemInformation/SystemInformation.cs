/*
 * Plain data classes that carry one machine's diagnostic report: host, company, OS details, add-in
 * and Outlook state, and each account's load behaviour and email addresses.
 */
using System;
using System.Collections.Generic;

namespace CyviNix.SystemInformation
{
    public class SystemInformation
    {
        /// <summary>
        /// Distinct valid addresses that SystemInformationOperation gathers from the Emails of all
        /// OsAccounts.
        /// </summary>
        public List<string> Emails { get; set; }
        public string HostName { get; set; }
        public string CompanyId { get; set; }
        public OperatingSystemInformation OperatingSystemInformation { get; set; }
        public AddInInformation AddInInformation { get; set; }
        public List<OsAccount> OsAccounts { get; set; }
    }

    public class OperatingSystemInformation
    {
        public string Edition { get; set; }
        public string Version { get; set; }
        public string BuildNumber { get; set; }
        public string Language { get; set; }
    }

    public class AddInInformation
    {
        /// <summary>
        /// Starts with an empty AddInDisabledInformation, so callers can read its members without a
        /// null check when no disabled data is found.
        /// </summary>
        public AddInInformation()
        {
            AddInDisabledInformation = new AddInDisabledInformation();
            IsAddInInstalled = false;
        }

        public bool IsAddInInstalled { get; set; }
        public string AddInDevelopmentVersion { get; set; }
        public string AddInVersion { get; set; }
        public string HklmLoadBehaviorValue { get; set; }
        /// <summary>
        /// String values stay empty when their probe fails; BootTime is text parsed from an event,
        /// not a DateTime.
        /// </summary>
        public string BootTime { get; set; }
        public string OutlookVersion { get; set; }
        public string OutlookArchitecture { get; set; }
        public bool IsOutlookRunning { get; set; }
        public string OutlookLastStartupTime { get; set; }
        public AddInDisabledInformation AddInDisabledInformation { get; set; }
    }

    public class AddInDisabledInformation
    {
        public string ThresholdTime { get; set; }
        public string TimeTaken { get; set; }
        public string DisableReason { get; set; }
        /// <summary>
        /// Nullable, so a missing disabled time can be represented without a sentinel date.
        /// </summary>
        public DateTime? LastDisabledTime { get; set; }
    }

    public class OsAccount
    {
        public string SId { get; set; }
        public string LoadBehaviorValue { get; set; }
        public bool IsAddInInDisabledItems { get; set; }
        public string LogonName { get; set; }
        public List<OsAccountEmail> Emails { get; set; }
    }

    public class OsAccountEmail
    {
        public string Email { get; set; }
        public string EmailServiceName { get; set; }
    }
}

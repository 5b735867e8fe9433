/*
 * Loads the add-in's configuration into process-wide static properties that other code, such as
 * the MsgBox dialogs, reads directly. Load opens the configuration file at the given path and
 * looks up each appSettings key in a fixed sequence. It assigns each key's text to the property of
 * the same name. Flags go through Convert.ToBoolean, and the three counts fall back to defaults
 * unless the text is a positive number. The two folder settings fall back to a folder that
 * GetTempDirectory creates under AddInEnvironment.EnvironmentPath. Load has to run before MsgBox
 * shows a dialog, or the title and captions it passes are still null.
 */
using PhishingReporter.Extensions;
using PhishingReporter.Helper;
using PhishingReporter.Logging;
using System;
using System.Configuration;
using System.IO;

namespace PhishingReporter
{
    /// <summary>
    /// Holds every add-in setting read from the mapped configuration file; all values stay unset
    /// until Load runs, so anything reading them earlier sees null, false or zero.
    /// </summary>
    public static class AppSettings
    {
        /// <summary>
        /// Load assigns every property from here down from the appSettings key with the same name.
        /// Renaming a key in the file without changing Load makes that lookup return null, and Load
        /// throws at that point.
        /// </summary>
        public static string ApiKey { get; private set; }
        public static string ApiUrl { get; private set; }
        public static string CompanyId { get; private set; }
        public static bool IsDefaultProxy { get; private set; }
        public static string BrandName { get; private set; }
        public static string AddInName { get; private set; }
        public static string AddInDevelopmentVersion { get; private set; }
        public static string WarningLabel { get; private set; }
        /// <summary>
        /// MsgBox passes this as the title of each dialog it shows, and passes the four captions
        /// below as button texts. They hold whatever text the file has, including an empty string.
        /// </summary>
        public static string MsgBoxTitle { get; private set; }
        public static string MsgBoxBtnYesText { get; private set; }
        public static string MsgBoxBtnNoText { get; private set; }
        public static string MsgBoxBtnCancelText { get; private set; }
        public static string MsgBoxBtnOkText { get; private set; }
        /// <summary>
        /// This is resolved once, in Load. If the folder is deleted afterwards, the property still
        /// names it, because nothing here checks again.
        /// </summary>
        public static string TempPath { get; private set; }
        public static bool IsDebugMode { get; private set; }
        /// <summary>
        /// This holds bytes, not the megabytes written in the file. A configured 3 becomes 3 * 1024
        /// * 1024 = 3145728, and a missing or invalid number takes the 5 megabyte default.
        /// </summary>
        public static int MaxLogFileSize { get; private set; }
        /// <summary>
        /// This is a plain count with no unit conversion. It stays 10 unless the file gives a
        /// positive number.
        /// </summary>
        public static int MaxLogArchiveFileCount { get; private set; }
        public static bool IsProcessAttachmentOnTheFly { get; private set; }

        public static string EmailSelectionErrorMessage { get; private set; }
        public static string EmailFormatErrorMessage { get; private set; }
        public static bool IsConfirmationBeforeAnalysis { get; private set; }
        public static string AnalysisConfirmationMessage { get; private set; }
        public static bool IsDeleteEmailBeforeAnalysis { get; private set; }
        public static bool IsDeleteWithoutConfirmation { get; private set; }
        public static string AnalysisEmailDeleteMessage { get; private set; }
        public static bool IsSendSimulationMails { get; private set; }
        public static string SimulationMailMessage { get; private set; }
        public static string AnalysisThankYouMessage { get; private set; }
        public static string NoInternetConnectionMessage { get; private set; }
        public static string EmailSendingErrorMessage { get; private set; }

        /// <summary>
        /// Recipients and message fields are stored as single strings. Load does not split
        /// addresses or check their format, so a list must already be written in the form the
        /// sending code expects.
        /// </summary>
        public static string To { get; private set; }
        public static string Cc { get; private set; }
        public static string Bcc { get; private set; }
        public static string Subject { get; private set; }
        public static string Content { get; private set; }
        public static string EnterpriseVaultUrl { get; private set; }

        public static bool IsSendInformationEmail { get; private set; }
        public static string ClientId { get; private set; }
        public static string Authority { get; private set; }

        /// <summary>
        /// MsgBox.ShowGenericError shows this text, then a new line reading "Operation: " followed
        /// by the caller's member name. For example, a call from a method named Report ends with
        /// "Operation: Report".
        /// </summary>
        public static string GenericErrorMessage { get; private set; }
        public static string CompletedMessageTemplate { get; private set; }
        public static string LoadingMessageTemplate { get; private set; }

        /// <summary>
        /// Unlike the properties above, this one and ParallelInvestigationCount have public
        /// setters. A value assigned outside Load skips the blank-or-missing-folder check that Load
        /// applies, and a later Load call overwrites it.
        /// </summary>
        public static string TempFilePath { get; set; }
        public static int ParallelInvestigationCount { get; set; }

        /// <summary>
        /// Reads each key from the configuration file at path, reopening the file for every read. A
        /// key absent from the file makes the Settings indexer return null, so the following .Value
        /// throws and stops loading. Keys read after that point keep their previous values.
        /// </summary>
        public static void Load(string path)
        {
            // Logging here runs before MaxLogFileSize and IsDebugMode are set, so this entry is
            // written under the logger's existing configuration.
            Logger.LogInfo("Addin settings initializing..");

            // This is the first key read. If the file has no ApiKey entry, Load stops here and
            // every property keeps its previous value.
            ApiKey = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = path },
                                                                     ConfigurationUserLevel.None).AppSettings.Settings["ApiKey"].Value;

            ApiUrl = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = path },
                                                                     ConfigurationUserLevel.None).AppSettings.Settings["ApiUrl"].Value;

            CompanyId = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = path },
                                                                        ConfigurationUserLevel.None).AppSettings.Settings["CompanyId"].Value;

            // Convert.ToBoolean accepts only "True" or "False" in any letter case, plus null,
            // which gives false; any other text, including an empty value, throws FormatException.
            IsDefaultProxy = Convert.ToBoolean(ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = path },
                                                                        ConfigurationUserLevel.None).AppSettings.Settings["IsDefaultProxy"].Value);

            // Branding strings are copied as written. An empty value in the file gives an empty
            // string, while a missing key stops Load.
            BrandName = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = path },
                                                                        ConfigurationUserLevel.None).AppSettings.Settings["BrandName"].Value;

            AddInName = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = path },
                                                                        ConfigurationUserLevel.None).AppSettings.Settings["AddInName"].Value;

            AddInDevelopmentVersion = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = path },
                                                                                      ConfigurationUserLevel.None).AppSettings.Settings["AddInDevelopmentVersion"].Value;

            WarningLabel = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = path },
                                                                           ConfigurationUserLevel.None).AppSettings.Settings["WarningLabel"].Value;

            MsgBoxTitle = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = path },
                                                                          ConfigurationUserLevel.None).AppSettings.Settings["MsgBoxTitle"].Value;
            // Each caption is read separately. For example, if the Yes and No texts are present
            // but Cancel is missing, Load stops at that key, leaving MsgBoxBtnCancelText,
            // MsgBoxBtnOkText and everything after them unchanged.
            MsgBoxBtnYesText = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = path },
                                                                          ConfigurationUserLevel.None).AppSettings.Settings["MsgBoxBtnYesText"].Value;
            MsgBoxBtnNoText = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = path },
                                                                          ConfigurationUserLevel.None).AppSettings.Settings["MsgBoxBtnNoText"].Value;
            MsgBoxBtnCancelText = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = path },
                                                                          ConfigurationUserLevel.None).AppSettings.Settings["MsgBoxBtnCancelText"].Value;
            MsgBoxBtnOkText = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = path },
                                                                          ConfigurationUserLevel.None).AppSettings.Settings["MsgBoxBtnOkText"].Value;

            // Falls back to the add-in's own folder when the value is blank or names a directory
            // that does not exist, so TempPath always names an existing directory. The configured
            // path is used as written.
            TempPath = string.IsNullOrWhiteSpace(ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = path },
                    ConfigurationUserLevel.None).AppSettings.Settings["TempPath"].Value)
                ? GetTempDirectory()
                : !Directory.Exists(ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = path },
                    ConfigurationUserLevel.None).AppSettings.Settings["TempPath"].Value)
                    ? GetTempDirectory()
                    : ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = path },
                    ConfigurationUserLevel.None).AppSettings.Settings["TempPath"].Value;

            // This is read after TempPath. A missing IsDebugMode key therefore leaves the new
            // TempPath in place, while IsDebugMode and every later property keep their old values.
            IsDebugMode = Convert.ToBoolean(ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = path },
            ConfigurationUserLevel.None).AppSettings.Settings["IsDebugMode"].Value);

            // Default of 5 megabytes, used when the configured value is missing, non-numeric or
            // not above zero.
            MaxLogFileSize = 5;
            // The configured value is in megabytes and is stored in bytes, because NLog's
            // ArchiveAboveSize and the size check in Logger compare against bytes. For example, 5
            // becomes 5 * 1024 * 1024 = 5242880. Values above 2047 overflow int, because the
            // multiplication is unchecked.
            MaxLogFileSize = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = path }, ConfigurationUserLevel.None).AppSettings.Settings["MaxLogFileSize"].Value
                .IsNumericAndGreaterThenZero() ? Convert.ToInt32(ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = path }, ConfigurationUserLevel.None).AppSettings.Settings["MaxLogFileSize"].Value) * 1024 * 1024
                : MaxLogFileSize * 1024 * 1024;

            // Default archive count, used unless the configured value is a number greater than
            // zero.
            MaxLogArchiveFileCount = 10;
            // For example, "3" gives 3, while "0" keeps the default 10. The key text is fetched
            // twice: once for the check and once for Convert.ToInt32.
            MaxLogArchiveFileCount = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = path }, ConfigurationUserLevel.None).AppSettings.Settings["MaxLogArchiveFileCount"].Value
                .IsNumericAndGreaterThenZero() ? Convert.ToInt32(ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = path }, ConfigurationUserLevel.None).AppSettings.Settings["MaxLogArchiveFileCount"].Value)
                : MaxLogArchiveFileCount;

            // This follows the same parsing as the other flags. "true" and "FALSE" parse, but "1",
            // "yes" or an empty value throw FormatException and end Load here.
            IsProcessAttachmentOnTheFly = Convert.ToBoolean(ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = path },
                ConfigurationUserLevel.None).AppSettings.Settings["IsProcessAttachmentOnTheFly"].Value);

            // Message texts are taken verbatim from the file and shown to the user as they are.
            EmailSelectionErrorMessage = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap
            {
                ExeConfigFilename = path
            }, ConfigurationUserLevel.None).AppSettings.Settings["EmailSelectionErrorMessage"].Value;

            EmailFormatErrorMessage = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap
            {
                ExeConfigFilename = path
            }, ConfigurationUserLevel.None).AppSettings.Settings["EmailFormatErrorMessage"].Value;

            // A value other than True or False ends Load here, so AnalysisConfirmationMessage and
            // all later properties are not updated.
            IsConfirmationBeforeAnalysis = Convert.ToBoolean(ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap
            {
                ExeConfigFilename = path
            }, ConfigurationUserLevel.None).AppSettings.Settings["IsConfirmationBeforeAnalysis"].Value);

            AnalysisConfirmationMessage = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap
            {
                ExeConfigFilename = path
            }, ConfigurationUserLevel.None).AppSettings.Settings["AnalysisConfirmationMessage"].Value;

            // This flag and the next are read independently. Neither one's value affects whether
            // the other key is read.
            IsDeleteEmailBeforeAnalysis = Convert.ToBoolean(ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap
            {
                ExeConfigFilename = path
            }, ConfigurationUserLevel.None).AppSettings.Settings["IsDeleteEmailBeforeAnalysis"].Value);

            // This key is parsed even when IsDeleteEmailBeforeAnalysis is false, so it must still
            // hold a valid boolean for Load to continue.
            IsDeleteWithoutConfirmation = Convert.ToBoolean(ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap
            {
                ExeConfigFilename = path
            }, ConfigurationUserLevel.None).AppSettings.Settings["IsDeleteWithoutConfirmation"].Value);

            AnalysisEmailDeleteMessage = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap
            {
                ExeConfigFilename = path
            }, ConfigurationUserLevel.None).AppSettings.Settings["AnalysisEmailDeleteMessage"].Value;

            AnalysisThankYouMessage = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap
            {
                ExeConfigFilename = path
            }, ConfigurationUserLevel.None).AppSettings.Settings["AnalysisThankYouMessage"].Value;

            NoInternetConnectionMessage = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap
            {
                ExeConfigFilename = path
            }, ConfigurationUserLevel.None).AppSettings.Settings["NoInternetConnectionMessage"].Value;

            EmailSendingErrorMessage = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap
            {
                ExeConfigFilename = path
            }, ConfigurationUserLevel.None).AppSettings.Settings["EmailSendingErrorMessage"].Value;

            // To, Cc and Bcc are read one after another with no emptiness check. An empty Cc or
            // Bcc entry is kept as an empty string rather than null.
            To = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap
            {
                ExeConfigFilename = path
            }, ConfigurationUserLevel.None).AppSettings.Settings["To"].Value;
            Cc = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap
            {
                ExeConfigFilename = path
            }, ConfigurationUserLevel.None).AppSettings.Settings["Cc"].Value;
            Bcc = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap
            {
                ExeConfigFilename = path
            }, ConfigurationUserLevel.None).AppSettings.Settings["Bcc"].Value;
            Subject = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap
            {
                ExeConfigFilename = path
            }, ConfigurationUserLevel.None).AppSettings.Settings["Subject"].Value;
            Content = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap
            {
                ExeConfigFilename = path
            }, ConfigurationUserLevel.None).AppSettings.Settings["Content"].Value;

            // This is stored as raw text. Load does not parse it as a URI, so a malformed address
            // is only noticed where the value is used.
            EnterpriseVaultUrl = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap
            {
                ExeConfigFilename = path
            }, ConfigurationUserLevel.None).AppSettings.Settings["EnterpriseVaultUrl"].Value;

            // This uses the same boolean rule as the other flags. It is read after
            // EnterpriseVaultUrl, so an invalid value here leaves the simulation, sign-in and
            // template settings below unchanged.
            IsSendInformationEmail = Convert.ToBoolean(ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap
            {
                ExeConfigFilename = path
            }, ConfigurationUserLevel.None).AppSettings.Settings["IsSendInformationEmail"].Value);

            IsSendSimulationMails = Convert.ToBoolean(ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap
            {
                ExeConfigFilename = path
            }, ConfigurationUserLevel.None).AppSettings.Settings["IsSendSimulationMails"].Value);
            SimulationMailMessage = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap
            {
                ExeConfigFilename = path
            }, ConfigurationUserLevel.None).AppSettings.Settings["SimulationMailMessage"].Value;

            // ClientId and Authority are plain strings here. Load does not check that either one
            // holds a non-empty value.
            ClientId = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap
            {
                ExeConfigFilename = path
            }, ConfigurationUserLevel.None).AppSettings.Settings["ClientId"].Value;
            Authority = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap
            {
                ExeConfigFilename = path
            }, ConfigurationUserLevel.None).AppSettings.Settings["Authority"].Value;

            // These are the last strings before TempFilePath. A file missing only these keys still
            // yields the dialog title and captions, because those are read earlier.
            GenericErrorMessage = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap
            {
                ExeConfigFilename = path
            }, ConfigurationUserLevel.None).AppSettings.Settings["GenericErrorMessage"].Value;
            // Templates are stored unformatted. Load fills in nothing, so any substitution happens
            // where the templates are used.
            CompletedMessageTemplate = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap
            {
                ExeConfigFilename = path
            }, ConfigurationUserLevel.None).AppSettings.Settings["CompletedMessageTemplate"].Value;
            LoadingMessageTemplate = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap
            {
                ExeConfigFilename = path
            }, ConfigurationUserLevel.None).AppSettings.Settings["LoadingMessageTemplate"].Value;

            // Same fallback rule as TempPath: a blank value or a directory that does not exist
            // resolves to the add-in's own folder.
            TempFilePath = string.IsNullOrWhiteSpace(ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = path },
                    ConfigurationUserLevel.None).AppSettings.Settings["TempFilePath"].Value)
                ? GetTempDirectory()
                : !Directory.Exists(ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = path },
                    ConfigurationUserLevel.None).AppSettings.Settings["TempFilePath"].Value)
                    ? GetTempDirectory()
                    : ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = path },
                    ConfigurationUserLevel.None).AppSettings.Settings["TempFilePath"].Value;

            // Default of 10, used unless the configured value is a number greater than zero. This
            // property has a public setter, so it can also be changed after Load.
            ParallelInvestigationCount = 10;
            // This is the last key read, so only a Load that gets through every earlier key sets
            // it. For example, "4" gives 4, while "-2" or "abc" keeps 10.
            ParallelInvestigationCount = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap
            {
                ExeConfigFilename = path
            }, ConfigurationUserLevel.None).AppSettings.Settings["ParallelInvestigationCount"].Value
                .IsNumericAndGreaterThenZero() ? Convert.ToInt32(ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap
                {
                    ExeConfigFilename = path
                }, ConfigurationUserLevel.None).AppSettings.Settings["ParallelInvestigationCount"].Value)
                : ParallelInvestigationCount;

            // Reached only if every key above was present and every flag parsed.
            Logger.LogInfo("Addin settings initialized");
        }

        /// <summary>
        /// Returns a PhishingReporter subfolder under AddInEnvironment.EnvironmentPath, creating it
        /// on first use so callers always get an existing directory.
        /// </summary>
        private static string GetTempDirectory()
        {
            // Both TempPath and TempFilePath can resolve through this method. When both fall back,
            // they name the same folder.
            var tempDirectory = Path.Combine(AddInEnvironment.EnvironmentPath, "PhishingReporter");
            // The folder is created only when it is missing. CreateDirectory also builds any
            // missing parent folders.
            if (!Directory.Exists(tempDirectory))
            {
                // A failure to create the folder, such as denied access, throws out of Load
                // partway through, after the earlier properties have been set.
                Directory.CreateDirectory(tempDirectory);
            }
            // The path is returned exactly as Path.Combine built it, without being made absolute
            // or normalised.
            return tempDirectory;
        }
    }
}

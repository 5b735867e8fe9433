using System.Reflection;

namespace PhishingReporter
{
	/// <summary>
	/// Class with environment information.
	/// </summary>
	public static class AddInEnvironment
	{
		/// <summary>
		/// Gets the development version number.
		/// </summary>
		/// <value>The version number.</value>
		public static string AddInDevelopmentVersion { get; }
		/// <summary>
		/// Gets the version number.
		/// </summary>
		/// <value>The version number.</value>
		public static string AddInVersion { get; }
		/// <summary>
		/// Gets the name of the OS.
		/// </summary>
		/// <value>The name of the OS.</value>
		public static string OsVersion { get; }
		/// <summary>
		/// Gets the OS language.
		/// </summary>
		/// <value>The OS language.</value>
		public static string OsLanguage { get; }
		/// <summary>
		/// Gets the Outlook version.
		/// </summary>
		/// <value>The Outlook version.</value>
		public static string OutlookVersion { get; }
		/// <summary>
		/// Gets the name of the host.
		/// </summary>
		/// <value>The name of the host.</value>
		public static string HostName { get; }

		/// <summary>
		/// Gets the environment path.
		/// </summary>
		/// <value>The environment path.</value>
		public static string EnvironmentPath { get; }

		/// <summary>
		/// Gets the OS account sid.
		/// </summary>
		/// <value>The OS account sid.</value>
		public static string OsAccountSid { get; }

		static AddInEnvironment()
		{
			//Code required to get development level version from app.config
			var configuration = GetConfiguration();
			AddInVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
			AddInDevelopmentVersion = configuration.AppSettings.Settings["AddInDevelopmentVersion"].Value;

			OsVersion = Helper.OsHelper.GetOsEdition();
			OutlookVersion = GetOutlookVersion();
			OsLanguage = System.Globalization.CultureInfo.CurrentCulture.Name;
			HostName = System.Environment.MachineName;
			EnvironmentPath = GetEnvironmentPath();
			OsAccountSid = Helper.OsHelper.GetOsAccountSid();
		}

		/// <summary>
		/// Gets the configuration.
		/// </summary>
		/// <returns>The app configuration.</returns>
		private static System.Configuration.Configuration GetConfiguration()
		{
			var fileMap = new System.Configuration.ExeConfigurationFileMap { ExeConfigFilename = ConfigurationFile.GetPath() };
			return System.Configuration.ConfigurationManager.OpenMappedExeConfiguration(fileMap, System.Configuration.ConfigurationUserLevel.None);
		}

		/// <summary>
		/// Gets the outlook version.
		/// </summary>
		/// <returns>The Outlook version.</returns>
		private static string GetOutlookVersion()
		{
			try
			{
				var path = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(
				@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\OUTLOOK.EXE")?
				.GetValue(string.Empty, string.Empty).ToString();

				if (string.IsNullOrEmpty(path))
				{
					path = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(
				@"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\App Paths\OUTLOOK.EXE")?
				.GetValue(string.Empty, string.Empty).ToString();
				}

				if (string.IsNullOrEmpty(path) || !System.IO.File.Exists(path))
				{
					return string.Empty;
				}

				return System.Diagnostics.FileVersionInfo.GetVersionInfo(path).FileVersion;
			}
			catch (System.Exception ex)
			{
				Logging.Logger.LogDebug("GetOutlookVersion : " + ex.ToString());
			}

			return string.Empty;
		}

		/// <summary>
		/// Gets the environment path.
		/// </summary>
		/// <returns>The environment path.</returns>
		private static string GetEnvironmentPath()
		{
			return System.IO.Path.Combine(
				System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData));
		}
	}
}

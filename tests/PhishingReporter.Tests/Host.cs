using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Xml.Linq;
using Microsoft.Office.Interop.Outlook;
using Newtonsoft.Json.Linq;
using Xunit;

// The add-in keeps its state in statics (settings, current module, console dialogs): one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PhishingReporter.Tests
{
	/// <summary>
	/// The add-in as Outlook's stand-in loads it: registered in a throw-away registry, loaded from there into an
	/// Outlook stand-in over a copy of the sample mailbox, talking to the reporting server stand-in on a free
	/// 127.0.0.1 port. Everything lives in one temp folder.
	/// </summary>
	internal static class Host
	{
		public static readonly string Root = Path.Combine(Path.GetTempPath(), "pr-tests-" + Guid.NewGuid().ToString("N").Substring(0, 8));
		public static readonly string Mailbox = Path.Combine(Root, "mailbox");
		public static readonly string Temp = Path.Combine(Root, "temp");
		public static global::Outlook.Application App;
		public static ReporterServer.Server Server;
		public static string ApiUrl;
		private static System.Exception _failed;

		static Host()
		{
			// The add-in writes relative paths (its log check, the vault's download folder) into the current directory.
			Directory.CreateDirectory(Root);
			Environment.CurrentDirectory = Root;
			EventHandler cleanUp = (sender, e) =>
			{
				Server?.Stop();
				Environment.CurrentDirectory = Path.GetTempPath();
				try
				{
					Directory.Delete(Root, true);
				}
				catch (IOException)
				{
				}
			};
			AppDomain.CurrentDomain.DomainUnload += cleanUp;
			AppDomain.CurrentDomain.ProcessExit += cleanUp;
			// Before the first registry key is opened: HKLM goes to MONO_REGISTRY_PATH, HKCU to Mono's user store.
			Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Root, "registry"));
			typeof(Microsoft.Win32.Registry).Assembly.GetType("Microsoft.Win32.KeyHandler")?
				.GetField("user_store", BindingFlags.Static | BindingFlags.NonPublic)?.SetValue(null, Path.Combine(Root, "user-registry"));
		}

		/// <summary>Runs the static constructor (registry isolation) for tests that need nothing else.</summary>
		public static void Isolate()
		{
		}

		public static void Start()
		{
			if (_failed != null)
				throw new InvalidOperationException("The host did not start", _failed);
			if (App != null)
				return;
			try
			{
				StartOnce();
			}
			catch (System.Exception e)
			{
				_failed = e;
				throw;
			}
		}

		private static void StartOnce()
		{
			var stubs = Path.Combine(FindUp("stubs"), "stubs");
			CopyDir(Path.Combine(stubs, "Outlook", "SampleMailbox"), Mailbox);
			CopyDir(Path.Combine(stubs, "Outlook", "SampleVault"), Path.Combine(Root, "server"));
			Directory.CreateDirectory(Temp);
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			var port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			ApiUrl = "http://127.0.0.1:" + port + "/api";
			Server = new ReporterServer.Server(ApiUrl, Path.Combine(Root, "server"));
			Server.Start();
			// The vault's COM API stand-in (libole32.so) deletes from the server stand-in's archived messages.
			Environment.SetEnvironmentVariable("VAULT_DIR", Path.Combine(Server.DataFolder, "ev"));
			Configure();
			AddinModule.AddinRegister(typeof(AddinModule));
			var output = new StringWriter();
			App = new global::Outlook.Application(Mailbox) { Out = output };
			App.LoadAddins();
			if (output.ToString().Contains("failed to load"))
				throw new InvalidOperationException(output.ToString());
		}

		/// <summary>Writes the add-in's App.config beside its DLL (the shipped one with these key/value overrides) and reloads it as startup does.</summary>
		public static void Configure(params string[] overrides)
		{
			var path = ConfigurationFile.GetPath();
			var doc = XDocument.Load(Path.Combine(FindUp("PhishingReporter"), "PhishingReporter", "src", "App.config"));
			var values = new[] { "ApiUrl", ApiUrl, "EnterpriseVaultUrl", ApiUrl.Replace("/api", ""), "AddInName", "Report Phish (test)", "BrandName", "Acme (test)",
				"TempPath", Temp, "TempFilePath", Temp, "IsConfirmationBeforeAnalysis", "false", "IsSendInformationEmail", "false",
				"MaxLogFileSize", "3", "MaxLogArchiveFileCount", "4" }.Concat(overrides).ToArray();
			for (var i = 0; i < values.Length; i += 2)
				doc.Descendants("add").Single(e => (string)e.Attribute("key") == values[i]).SetAttributeValue("value", values[i + 1]);
			doc.Save(path);
			if (App != null)
				AppSettings.Load(path);
		}

		/// <summary>Runs Outlook commands with these lines as the user's dialog answers; returns what was printed.</summary>
		public static string Run(string answers, params string[] commands)
		{
			return Run(answers, () =>
			{
				foreach (var command in commands)
					App.Execute(command);
			});
		}

		public static string Run(string answers, Action action)
		{
			Start();
			foreach (var file in Directory.GetFiles(Path.Combine(Server.DataFolder, "requests")))
				File.Delete(file);
			var output = new StringWriter();
			TextWriter oldOut = Console.Out, appOut = App.Out;
			TextReader oldIn = Console.In;
			Console.SetOut(output);
			Console.SetIn(new StringReader(answers));
			App.Out = output;
			try
			{
				action();
			}
			finally
			{
				Console.SetOut(oldOut);
				Console.SetIn(oldIn);
				App.Out = appOut;
			}
			return output.ToString();
		}

		/// <summary>What the server stored for the requests since the last Run, by file suffix ("POST_heartbeat.txt", "POST_notify_email_v2.Data.json").</summary>
		public static string[] Requests(string suffix)
		{
			return Directory.GetFiles(Path.Combine(Server.DataFolder, "requests"), "*_" + suffix).OrderBy(f => f).Select(File.ReadAllText).ToArray();
		}

		/// <summary>One heartbeat, as the add-in's timer handler runs it.</summary>
		public static void Beat()
		{
			typeof(AddIn).GetMethod("OnPingTimedEvent", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { null, null });
		}

		/// <summary>The add-in's log: NLog puts its relative file name under the host's base directory.</summary>
		public static string Log()
		{
			var file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Logging.Logger.GetFilePath());
			using (var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
				return new StreamReader(stream).ReadToEnd();
		}

		/// <summary>The server's work queue for one account (what its next heartbeat answers).</summary>
		public static void Queue(string account, JObject work)
		{
			File.WriteAllText(Path.Combine(Server.DataFolder, "heartbeat", account + ".json"), work.ToString());
		}

		public static MailItem Mail(string item)
		{
			Start();
			return (MailItem)App.Session.GetItemFromID(App.EntryId(item));
		}

		public static JObject Report()
		{
			return JObject.Parse(Requests("POST_notify_email_v2.Data.json").Single());
		}

		/// <summary>A fresh copy of a sample item in the same folder, so a test may move or change it.</summary>
		public static string Copy(string item, string prefix = "t")
		{
			Start();
			var copy = Path.Combine(Path.GetDirectoryName(item), prefix + Guid.NewGuid().ToString("N").Substring(0, 6) + Path.GetExtension(item));
			File.Copy(Path.Combine(Mailbox, item), Path.Combine(Mailbox, copy));
			return copy.Replace('\\', '/');
		}

		public static bool Exists(string item)
		{
			return File.Exists(Path.Combine(Mailbox, item));
		}

		private static string FindUp(string name)
		{
			var dir = new DirectoryInfo(Path.GetDirectoryName(new Uri(typeof(Host).Assembly.CodeBase).LocalPath));
			while (!Directory.Exists(Path.Combine(dir.FullName, name)))
				dir = dir.Parent;
			return dir.FullName;
		}

		private static void CopyDir(string from, string to)
		{
			foreach (var file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
			{
				var target = Path.Combine(to, file.Substring(from.Length + 1));
				Directory.CreateDirectory(Path.GetDirectoryName(target));
				File.Copy(file, target);
			}
		}
	}
}

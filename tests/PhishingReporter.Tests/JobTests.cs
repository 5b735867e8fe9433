/*
 * Drives the whole add-in through Host, a scripted Outlook session: Host.Run takes the answer to
 * type at prompts, then commands such as cd, select, open, click and key, or a delegate such as
 * Host.Beat, and returns the console output. Server traffic is read back through Host.Requests,
 * whose names combine HTTP method and route, and through Host.Report. Heartbeat replies are queued
 * per account with Host.Queue before a beat. Fixture mails are copied with Host.Copy before use,
 * so moves and deletes leave the originals for later tests. The constructor configures again
 * before every test, which keeps settings changed by an earlier test from carrying over.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using NLog;
using NLog.Targets;
using PhishingReporter.Dto;
using PhishingReporter.Modules.Action;
using Xunit;

namespace PhishingReporter.Tests
{
	/// <summary>The add-in's jobs, run through the Outlook stand-in's commands against the reporting server stand-in.</summary>
	public class JobTests
	{
		/// <summary>
		/// Paths are relative to Host.Mailbox, with the account address as the top folder.
		/// </summary>
		private const string Alice = "alice@example.com", Invoice = "alice@example.com/Inbox/01-invoice.eml", Contact = "alice@example.com/Inbox/05-contact.vcf";
		/// <summary>
		/// The two explorer ribbon buttons; the report theory clicks each after selecting a mail.
		/// </summary>
		private const string Explorer1 = "adxRibbonButton_bbe4fb69e6e04e9f8efa85d4be231b94", Explorer2 = "adxRibbonButton_d338660f37dd4ccda78d263d47e5f1ac";
		/// <summary>
		/// The two inspector ribbon buttons, clicked after opening the mail in its own window.
		/// </summary>
		private const string Inspector1 = "adxRibbonButton_c5bd08a2d03f4a0589a1ccd2e3916e3d", Inspector2 = "adxRibbonButton_ca2e1fb8ae554e2fb53f0ff58df4c7fd";

		public JobTests()
		{
			Host.Start();
			Host.Configure();
		}

		[Fact]
		public void Startup_AppliesSettingsRibbonCategoryAndDiagnosticStatus()
		{
			var groups = AddinModule.CurrentInstance.RibbonTabs.SelectMany(t => t.Controls).ToList();
			// Four groups across all ribbon tabs, and every group and button caption comes from
			// the configured settings.
			Assert.Equal(4, groups.Count);
			Assert.All(groups, g => Assert.Equal("Acme (test)", g.Caption));
			Assert.All(groups.SelectMany(g => g.Controls), b => Assert.Equal("Report Phish (test)", b.Caption));
			foreach (var account in new[] { Alice, "bob@example.org" })
				Assert.Contains("Suspicious E-Mail", File.ReadAllText(Path.Combine(Host.Mailbox, account, "categories.txt")));
			var log = (FileTarget)LogManager.Configuration.FindTargetByName("logfile");
			// 3 * 1024 * 1024 = 3 145 728 bytes before the log file is archived, with at most four
			// archives kept.
			Assert.Equal(3 * 1024 * 1024, log.ArchiveAboveSize);
			Assert.Equal(4, log.MaxArchiveFiles);
			object status = null;
			// The status value is written in the background, so the registry is polled up to 50
			// times at 100 ms intervals (5 s) before expecting 0.
			for (var i = 0; i < 50 && status == null; i++, Thread.Sleep(100))
				status = Registry.GetValue(@"HKEY_CURRENT_USER\SOFTWARE\IxdeRio\PhishingReporter.Outlook.Addin", "AddInDiagnosticStatus", null);
			Assert.Equal(0, status);
		}

		[Fact]
		public void Registration_WritesTheKeyOutlookLoadsFrom()
		{
			const string key = @"HKEY_LOCAL_MACHINE\Software\Microsoft\Office\Outlook\Addins\PhishingReporter.Outlook.Addin";
			try
			{
				// LoadBehavior 3 and a Path equal to the add-in assembly's local path are what the
				// registration writes.
				Assert.Equal(3, Registry.GetValue(key, "LoadBehavior", null));
				Assert.Equal(new Uri(typeof(AddinModule).Assembly.CodeBase).LocalPath, Registry.GetValue(key, "Path", null));
				AddinModule.AddinUnregister(typeof(AddinModule));
				Assert.Null(Registry.GetValue(key, "LoadBehavior", null));
				// A new application over the same mailbox, with its output discarded, finds
				// nothing to load once the key is gone.
				Assert.Empty(new global::Outlook.Application(Host.Mailbox) { Out = TextWriter.Null }.LoadAddins());
			}
			finally
			{
				// Registering creates modules of its own: load the add-in again, from the registry, as Outlook does.
				AddinModule.AddinRegister(typeof(AddinModule));
				Host.App.Addins.Clear();
				// Later tests share Host.App, so the add-in must be loaded again exactly once
				// before this test ends.
				Assert.Single(Host.App.LoadAddins());
			}
		}

		[Theory]
		[InlineData(Explorer1, "select")]
		[InlineData(Explorer2, "select")]
		[InlineData(Inspector1, "open")]
		[InlineData(Inspector2, "open")]
		public void Report_EachButtonPostsTheMailAndThanks(string button, string window)
		{
			var mail = Host.Copy(Invoice);
			// The empty first argument means no prompt answer is needed; the window command is
			// "select" for explorer buttons and "open" for inspector ones.
			var output = Host.Run("", "cd alice@example.com/Inbox", window + " " + mail, "click " + button);
			Assert.Contains(AppSettings.AnalysisThankYouMessage, output);
			var report = Host.Report();
			Assert.Equal(Alice, (string)report["email"]);
			// The reported mail id must equal the entry id Outlook gives the copied file.
			Assert.Equal(Host.App.EntryId(mail), (string)report["mailId"]);
			Assert.Equal("Inbox", (string)report["folderName"]);
			Assert.Equal((int)FolderType.Inbox, (int)report["folderType"]);
			Assert.Equal("203.0.113.45", (string)report["senderIp"]);
			Assert.Equal("support@paypa1-secure.example", (string)report["from"]);
			Assert.Equal(1, (int)report["attachmentCount"]);
			Assert.Contains(report["recipients"], r => (string)r["email"] == "bob@example.org" && (int)r["recipientType"] == (int)RecipientType.Cc);
			Assert.Contains(report["headers"], h => (string)h["key"] == "Message-ID");
			// The raw message travels in a separate File.eml request, next to the Data.json fields
			// checked above.
			Assert.Contains("Subject: Your invoice 2026-1187 is overdue", Host.Requests("POST_notify_email_v2.File.eml").Single());
		}

		[Theory]
		[InlineData("IsConfirmationBeforeAnalysis=true", "n", false, false)]
		[InlineData("IsConfirmationBeforeAnalysis=true", "y", true, false)]
		[InlineData("IsDeleteEmailBeforeAnalysis=true;IsDeleteWithoutConfirmation=true", "", true, true)]
		[InlineData("IsDeleteEmailBeforeAnalysis=true", "Yes", true, true)]
		[InlineData("IsDeleteEmailBeforeAnalysis=true", "n", true, false)]
		public void Report_ConfirmationAndDeleteBeforeAnalysis(string settings, string answer, bool reported, bool deleted)
		{
			// Splitting on '=' and ';' turns "A=true;B=true" into the flat list A, true, B, true,
			// which is the name/value form Configure takes.
			Host.Configure(settings.Split('=', ';'));
			var mail = Host.Copy(Invoice);
			var output = Host.Run(answer, "select " + mail, "click " + Explorer1);
			// A prompt appears exactly when the row supplies an answer;
			// delete-without-confirmation supplies none and gets none.
			Assert.Equal(answer != "", output.Contains("[Yes] [No]"));
			// Only the confirmation prompt offers Cancel; the delete prompt offers Yes and No.
			Assert.Equal(settings.StartsWith("IsConfirmation"), output.Contains("[Yes] [No] [Cancel]"));
			// Declining the delete still reports the mail, while declining the confirmation stops
			// the report.
			Assert.Equal(reported, Host.Requests("POST_notify_email_v2.Data.json").Length == 1);
			Assert.Equal(reported, output.Contains(AppSettings.AnalysisThankYouMessage));
			// A deleted mail keeps its file name in Deleted Items, so existence there and absence
			// from the Inbox are checked together.
			Assert.Equal(deleted, Host.Exists("alice@example.com/Deleted Items/" + Path.GetFileName(mail)));
			Assert.Equal(!deleted, Host.Exists(mail));
		}

		[Fact]
		public void Report_InformationMailCarriesTheMailAndItsHeaders()
		{
			// {SUBJECT} in the configured subject is replaced by the reported mail's subject, as
			// the assertion below shows.
			Host.Configure("IsSendInformationEmail", "true", "To", "soc@example.com", "Subject", "Reported: {SUBJECT}");
			var sentItems = Path.Combine(Host.Mailbox, Alice, "Sent Items");
			// Sent Items is listed before and after the run so that only the one new mail is read.
			var before = Directory.GetFiles(sentItems, "*.eml");
			Host.Run("", "select " + Host.Copy(Invoice), "click " + Explorer1);
			var sent = File.ReadAllText(Directory.GetFiles(sentItems, "*.eml").Except(before).Single());
			Assert.Contains("soc@example.com", sent);
			Assert.Contains("Reported: Your invoice 2026-1187 is overdue", sent);
			Assert.Contains("headers.txt", sent);
			Assert.Contains("message/rfc822", sent);
			// The temporary headers file is removed once the information mail has gone out.
			Assert.False(File.Exists(AppSettings.TempFilePath + "\\headers.txt"));

			// A simulation mail gets its own message, is reported without the file, and no information mail goes out.
			before = Directory.GetFiles(sentItems, "*.eml");
			var output = Host.Run("", "select " + Host.Copy("alice@example.com/Inbox/02-simulation.eml"), "click " + Explorer1);
			Assert.Contains(AppSettings.SimulationMailMessage, output);
			Assert.True((bool)Host.Report()["isSendSimulationMails"]);
			Assert.Empty(Host.Requests("POST_notify_email_v2.File.eml"));
			Assert.Equal(before, Directory.GetFiles(sentItems, "*.eml"));
		}

		[Fact]
		public void Report_ArchivedMailIsDownloadedFromTheVaultAndReportedAsStored()
		{
			// An archived mail's body is fetched from the vault with one GET, and the posted
			// message carries the vault's text, not the shortcut's.
			Host.Run("", "select " + Host.Copy("alice@example.com/Inbox/04-archived.eml"), "click " + Explorer1);
			Assert.Equal((int)FolderType.Stored, (int)Host.Report()["folderType"]);
			Assert.Single(Host.Requests("GET_EnterpriseVault_download.asp.txt"));
			Assert.Contains("IBAN XX00", Host.Requests("POST_notify_email_v2.File.eml").Single());
		}

		[Theory]
		[InlineData("select", Explorer1, "EmailSelectionErrorMessage")]
		[InlineData("select " + Contact, Explorer2, "EmailFormatErrorMessage")]
		[InlineData("open " + Contact, Inspector1, "EmailFormatErrorMessage")]
		[InlineData("select " + Invoice, Explorer1, "EmailSendingErrorMessage")]
		public void Report_ShowsTheConfiguredErrorMessage(string pick, string button, string message)
		{
			if (message == "EmailSendingErrorMessage")
				Host.Configure("ApiUrl", Host.ApiUrl + "/missing");
			var output = Host.Run("", pick, "click " + button);
			// The expected text is read from the static AppSettings property named in the row, so
			// each row checks its own configured message.
			Assert.Contains((string)typeof(AppSettings).GetProperty(message).GetValue(null), output);
			Assert.DoesNotContain(AppSettings.AnalysisThankYouMessage, output);
		}

		[Fact]
		public void Heartbeat_AppliesActionsAndPutsTheirStatusesBack()
		{
			// The permanently deleted mail's name sorts first, and both come into Deleted Items within one second. A mail
			// already in Deleted Items comes before them; the permanent delete-and-notify finds copies of its text there.
			string warn = Host.Copy(Invoice), delete = Host.Copy(Invoice, "zz"), hardDelete = Host.Copy(Invoice, "aa"), notify = Host.Copy(Invoice), notifyHard = Host.Copy(Invoice);
			// This copy is moved into Deleted Items by hand, so it is already trashed before the
			// beat asks for its permanent delete.
			string copy = Host.Copy(Invoice), trashed = "alice@example.com/Deleted Items/" + Path.GetFileName(copy);
			Directory.CreateDirectory(Path.Combine(Host.Mailbox, "alice@example.com/Deleted Items"));
			File.Move(Path.Combine(Host.Mailbox, copy), Path.Combine(Host.Mailbox, trashed));
			Func<string, JObject> action = item => new JObject { ["investigationId"] = "inv-a", ["emailId"] = Host.App.EntryId(item), ["warningMessage"] = "Do not open" };
			// The same action with isPermanentDelete set, so each list mixes soft and permanent
			// deletes.
			Func<string, JObject> permanent = item => { var a = action(item); a["isPermanentDelete"] = true; return a; };
			Host.Queue(Alice, new JObject
			{
				["warningActions"] = new JArray(action(warn)),
				["deleteActions"] = new JArray(action(delete), permanent(hardDelete), permanent(trashed)),
				["deleteAndNotifyActions"] = new JArray(action(notify), permanent(notifyHard))
			});
			// One heartbeat picks up the queued reply and applies all three action lists.
			Host.Run("", Host.Beat);
			// A warning adds its message as a category after the suspicious-mail category.
			Assert.Equal("Suspicious E-Mail,Do not open", Categories(warn));
			foreach (var moved in new[] { delete, notify })
				Assert.True(Host.Exists("alice@example.com/Deleted Items/" + Path.GetFileName(moved)), moved);
			foreach (var gone in new[] { hardDelete, notifyHard })
				Assert.False(Host.Exists(gone) || Host.Exists("alice@example.com/Deleted Items/" + Path.GetFileName(gone)), gone);
			Assert.False(Host.Exists(trashed), trashed);
			// Delete-and-notify moves the mail and also tags it with the warning categories.
			Assert.Equal("Suspicious E-Mail,Do not open", Categories("alice@example.com/Deleted Items/" + Path.GetFileName(notify)));
			foreach (var route in new[] { "warning", "delete", "delete-and-notify" })
			{
				// Each action route gets exactly one status update for the account, and every item
				// in it must be Completed.
				var update = JObject.Parse(Host.Requests("PUT_investigations_actions-" + route + ".txt").Single());
				Assert.Equal(Alice, (string)update["email"]);
				Assert.All(update["items"], i => Assert.Equal("Completed", (string)i["status"]));
			}
			// The first delete item is the soft delete, which moves the mail, and its update must
			// carry the id the mail has after the move.
			Assert.NotEmpty((string)JObject.Parse(Host.Requests("PUT_investigations_actions-delete.txt")[0])["items"][0]["newEmailId"]);
		}

		[Fact]
		public void Heartbeat_DeletesAnArchivedMailFromTheVault()
		{
			var vault = Path.Combine(Host.Server.DataFolder, "ev");
			// The vault folder holds exactly one saveset file, and its bytes are kept so finally
			// can restore it.
			var saveset = Directory.GetFiles(vault).Single();
			var message = File.ReadAllBytes(saveset);
			try
			{
				// A soft delete sets the vault's copy aside; put back, a permanent delete removes it.
				foreach (var permanent in new[] { false, true })
				{
					var archived = Host.Copy("alice@example.com/Inbox/04-archived.eml");
					var action = new JObject { ["investigationId"] = "inv-v", ["emailId"] = Host.App.EntryId(archived), ["isPermanentDelete"] = permanent };
					Host.Queue(Alice, new JObject { ["deleteActions"] = new JArray(action) });
					// Only log text added during this beat is searched for deletion errors.
					var log = Host.Log().Length;
					Host.Run("", Host.Beat);
					Assert.Equal("Completed", (string)JObject.Parse(Host.Requests("PUT_investigations_actions-delete.txt").Single())["items"][0]["status"]);
					Assert.DoesNotContain("deletion error", Host.Log().Substring(log));
					Assert.False(File.Exists(saveset));
					var setAside = Path.Combine(vault, "deleted", Path.GetFileName(saveset));
					Assert.Equal(!permanent, File.Exists(setAside));
					if (!permanent)
						File.Move(setAside, saveset);
				}
			}
			finally
			{
				File.WriteAllBytes(saveset, message);
			}
		}

		[Fact]
		public void Heartbeat_FirstBeatChecksTheFileSystemOnceInTheLog()
		{
			// The private static flag is set through reflection, so the first-beat check runs in
			// this test no matter which heartbeats ran earlier.
			typeof(AddIn).GetField("_isFirstHeartbeat", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, true);
			var before = Host.Log().Length;
			// Two beats in one run show that the check runs on the first beat only.
			var output = Host.Run("", () => { Host.Beat(); Host.Beat(); });
			var logged = Host.Log().Substring(before);
			Assert.Single(Regex.Matches(logged, "START : FILE SYSTEM ACCESS CHECK"));
			// Three locations are reported writable, and their probe files are removed afterwards.
			Assert.Equal(3, Regex.Matches(logged, "is writable = True").Count);
			Assert.Empty(Directory.GetFiles(Host.Temp, "FileSystemAccessCheck_*.txt"));
			Assert.DoesNotContain("saved to", output);
			// 2 * 2 reads as two beats, each posting the heartbeat twice.
			Assert.Equal(2 * 2, Host.Requests("POST_heartbeat.txt").Length);
		}

		[Fact]
		public void Heartbeat_RunsAnInvestigationAndStopsItWhenCancelled()
		{
			// A fresh id per run keeps cached state and recorded requests from other runs apart.
			var id = "inv-" + Guid.NewGuid().ToString("N").Substring(0, 6);
			var investigation = new JObject
			{
				["investigationId"] = id, ["investigationScanTypeId"] = "scan", ["investigationType"] = "Auto", ["status"] = "Active",
				["startDate"] = "01/11/2026 00:00", ["endDate"] = "31/12/2026 23:00",
				["headers"] = new JArray(new JObject { ["subject"] = "invoice 2026-1187" }),
				["bodies"] = new JArray(new JObject { ["keyword"] = "IBAN" }),
				["attachments"] = new JArray(new JObject { ["extension"] = "txt" })
			};
			Host.Queue(Alice, new JObject { ["investigations"] = new JArray(investigation) });
			Host.Run("", Host.Beat);
			Assert.True(JObject.Parse(Host.Requests("POST_investigations_" + id + "_user.txt").Single()).Value<int>("totalMailCount") > 0);
			// Several results can share a subject, so only the first result per subject is
			// checked.
			var results = Host.Requests("POST_investigations_" + id + "_result.txt").Select(JObject.Parse).GroupBy(r => (string)r["subject"]).ToDictionary(g => g.Key, g => g.First());
			Assert.Equal(new[] { "Updated bank details", "You are our lucky winner", "Your invoice 2026-1187 is overdue" }, results.Keys.OrderBy(k => k));
			// Numeric tags are mapped to InvestigationFilterTag names, so each mail's matched
			// filters read as text.
			Func<string, string> tags = subject => string.Join(",", results[subject]["investigationFilterTagList"].Select(t => (InvestigationFilterTag)(int)t));
			// The invoice matches on the subject header only, the bank-details mail on its body
			// keyword and attachment extension, and the winner mail on its extension alone.
			Assert.Equal("HeaderSubject", tags("Your invoice 2026-1187 is overdue"));
			Assert.Equal("BodyKeyword,AttachmentExtension", tags("Updated bank details"));
			Assert.Equal((int)FolderType.Stored, (int)results["Updated bank details"]["folderType"]);
			Assert.Equal("AttachmentExtension", tags("You are our lucky winner"));
			Assert.Equal((int)FolderType.JunkEmail, (int)results["You are our lucky winner"]["folderType"]);
			Assert.NotEmpty(Host.Requests("PUT_investigations_" + id + "_progress.txt"));
			Assert.Single(Host.Requests("PUT_investigations_" + id + "_user.txt"));
			Assert.False(AddInCacheRepository.Instance.GetItem(Alice, id).IsStopped);

			investigation["status"] = "Cancelled";
			Host.Queue(Alice, new JObject { ["investigations"] = new JArray(investigation) });
			Host.Run("", Host.Beat);
			Assert.True(AddInCacheRepository.Instance.GetItem(Alice, id).IsStopped);
			// The second beat must post no user count. This relies on Requests holding only what
			// the latest run recorded.
			Assert.Empty(Host.Requests("POST_investigations_" + id + "_user.txt"));
		}

		[Fact]
		public void Heartbeat_InvestigationWindowIsTakenToTheUserTimeZone()
		{
			var zone = Environment.GetEnvironmentVariable("TZ");
			try
			{
				// India is 5:30 ahead: 10:30 to 12:00 UTC is 16:00 to 17:30 there, and the reply came in at 12:00 UTC.
				Environment.SetEnvironmentVariable("TZ", "Asia/Kolkata");
				// TimeZoneInfo caches the local zone, so the cache is cleared after TZ changes
				// here and again after it is restored.
				TimeZoneInfo.ClearCachedData();
				var id = "inv-" + Guid.NewGuid().ToString("N").Substring(0, 6);
				var investigation = new JObject
				{
					["investigationId"] = id, ["investigationScanTypeId"] = "scan", ["investigationType"] = "Auto", ["status"] = "Active",
					["startDate"] = "05/12/2026 10:30", ["endDate"] = "05/12/2026 12:00", ["headers"] = new JArray(new JObject { ["subject"] = "Quarterly report" })
				};
				Host.Queue(Alice, new JObject { ["investigations"] = new JArray(investigation) });
				Host.Run("", Host.Beat);
				var subjects = Host.Requests("POST_investigations_" + id + "_result.txt").Select(r => (string)JObject.Parse(r)["subject"]);
				// Both the original and its reply fall inside the window once it is taken to the
				// user's zone, and they are the only results.
				Assert.Equal(new[] { "Quarterly report", "RE: Quarterly report" }, subjects.OrderBy(s => s));
			}
			finally
			{
				Environment.SetEnvironmentVariable("TZ", zone);
				TimeZoneInfo.ClearCachedData();
			}
		}

		[Fact]
		public void CrashShortcut_SavesAccountAndInvestigationReports()
		{
			var output = Host.Run("", "key Ctrl+Shift+F9");
			// The output names the report file the shortcut saved, and the regex takes its path up
			// to ".txt".
			var text = File.ReadAllText(Regex.Match(output, @"saved to (.+\.txt)").Groups[1].Value);
			Assert.Contains("REPORT-1 END", text);
			Assert.Contains("REPORT-2 END", text);
			Assert.Contains("INVESTIGATION-2 on bob@example.org", text);
			Assert.Contains("Finished scanning folder Junk Email", text);
		}

		private static string Categories(string item)
		{
			// Categories are split on commas, trimmed and joined again, so "a, b" compares as
			// "a,b".
			return string.Join(",", Host.Mail(item).Categories.Split(',').Select(c => c.Trim()));
		}

		[Fact]
		public void Actions_ReportMissingAndNonMailItems()
		{
			string missing = new string('0', 48), contact = Host.App.EntryId(Contact);
			var statuses = new[]
			{
				new WarningAction().Process(new List<WarningActionDto> { new WarningActionDto { EmailId = missing }, new WarningActionDto { EmailId = contact } }),
				new DeleteAction().Process(new List<DeleteActionDto> { new DeleteActionDto { EmailId = missing }, new DeleteActionDto { EmailId = contact, IsPermanentDelete = true } }),
				new DeleteAndNotifyAction().Process(new List<DeleteAndNotifyActionDto> { new DeleteAndNotifyActionDto { EmailId = missing }, new DeleteAndNotifyActionDto { EmailId = contact } })
			};
			foreach (var status in statuses)
			{
				// For each action type, the missing id ends as CompletedWithError with a message,
				// and the contact ends as ItemNotFound because it is not a mail.
				Assert.Equal("CompletedWithError,ItemNotFound", string.Join(",", status.Select(s => s.Status)));
				Assert.NotEmpty(status[0].ErrorMsg);
			}
			// The contact survives even the permanent delete requested for it.
			Assert.True(Host.Exists(Contact));
		}
	}
}

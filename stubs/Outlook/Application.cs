// Stand-in for Microsoft Outlook: the application object, its explorer and inspector, the add-in loader and the user's typed commands.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using AddinExpress.MSO;
using Ol = Microsoft.Office.Interop.Outlook;

namespace Outlook
{
	/// <summary>
	/// This application is built over a folder of mail files, unlike Outlook. It acts only through
	/// typed commands passed to Execute, which stand in for the user's clicks.
	/// </summary>
	public class Application : Ol._Application
	{
		private readonly Explorer _explorer;
		private Inspector _inspector;
		private TextWriter _out = TextWriter.Synchronized(Console.Out);

		public Application(string mailboxDir)
		{
			if (!Directory.Exists(mailboxDir))
				throw new DirectoryNotFoundException("No mailbox folder " + mailboxDir);
			// COM activation in this process finds the ole32 stand-in (mscorlib asks for "libole32.so", which matches a loaded library of that name).
			var ole32 = Path.Combine(Path.GetDirectoryName(typeof(Application).Assembly.Location), "libole32.so");
			if (File.Exists(ole32))
				dlopen(ole32, 2 | 0x100);
			Mailbox = new Mailbox(this, mailboxDir);
			var first = Mailbox.Accounts.FirstOrDefault();
			_explorer = new Explorer { CurrentFolder = first?.Store.GetDefaultFolder(Ol.OlDefaultFolders.olFolderInbox) };
		}

		[DllImport("libdl.so.2")]
		private static extern IntPtr dlopen(string file, int flags);

		public Mailbox Mailbox { get; }
		public List<ADXAddinModule> Addins { get; } = new List<ADXAddinModule>();

		/// <summary>Where command output and mailbox changes are written (Console.Out by default).</summary>
		public TextWriter Out
		{
			get { return _out; }
			set { _out = TextWriter.Synchronized(value); }
		}

		public void Log(string line)
		{
			Out.WriteLine("[Outlook] " + line);
		}

		#region _Application
		public Ol.NameSpace Session => new NameSpace(Mailbox);

		public Ol.NameSpace GetNamespace(string Type)
		{
			if (Type != "MAPI")
				throw new COMException("Unknown namespace type " + Type);
			return Session;
		}

		/// <summary>
		/// Always the one explorer made in the constructor, never null, whereas Outlook gives null
		/// when no explorer window is open.
		/// </summary>
		public Ol.Explorer ActiveExplorer()
		{
			return _explorer;
		}

		public Ol.Inspector ActiveInspector()
		{
			return _inspector;
		}

		public object CreateItem(Ol.OlItemType ItemType)
		{
			// Outlook also creates contacts, appointments and other item types; this stub throws a
			// COMException for any type but mail.
			if (ItemType != Ol.OlItemType.olMailItem)
				throw new COMException("Only mail items can be created here.");
			var message = new MimeKit.MimeMessage();
			message.Body = new MimeKit.TextPart("plain") { Text = "" };
			return new MailItem(Mailbox, message);
		}

		/// <summary>Opens a saved message (MIME source) as a mail that is in no folder.</summary>
		public object CreateItemFromTemplate(string TemplatePath, object InFolder = null)
		{
			// InFolder is ignored and the file must be MIME source. Outlook opens its own template
			// files and can place the item in the given folder.
			return new MailItem(Mailbox, MimeKit.MimeMessage.Load(TemplatePath));
		}
		#endregion

		#region Add-in loading
		/// <summary>Loads every registered add-in that starts with Outlook.</summary>
		public List<ADXAddinModule> LoadAddins()
		{
			foreach (var addin in Program.RegisteredAddins())
			{
				try
				{
					LoadAddin(addin.Value, addin.Key);
				}
				catch (Exception e)
				{
					Log("Add-in " + addin.Key + " (" + addin.Value + ") failed to load: " + e);
				}
			}
			if (Addins.Count == 0)
				Log("No add-in is registered under HKCU/HKLM\\" + Program.AddinsKey + " with LoadBehavior 3.");
			return Addins;
		}

		public ADXAddinModule LoadAddin(string assemblyPath, string progId = null)
		{
			Program.ProbeFolders.Add(Path.GetDirectoryName(Path.GetFullPath(assemblyPath)));
			var name = AssemblyName.GetAssemblyName(assemblyPath).Name;
			var assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == name) ?? Assembly.LoadFrom(assemblyPath);
			var type = assembly.GetTypes().First(t => typeof(ADXAddinModule).IsAssignableFrom(t) && (progId == null ||
				string.Equals(progId, t.GetCustomAttribute<ProgIdAttribute>()?.Value, StringComparison.OrdinalIgnoreCase)));
			return LoadAddin(type);
		}

		/// <summary>Creates the module with this application as its host, raises its startup and prints its ribbon.</summary>
		public ADXAddinModule LoadAddin(Type moduleType)
		{
			var module = (ADXAddinModule)Activator.CreateInstance(moduleType);
			module.HostApplication = this;
			Addins.Add(module);
			Log("Loaded add-in " + module.AddinName + " (" + moduleType.FullName + ", " + new Uri(moduleType.Assembly.CodeBase).LocalPath + ")");
			module.RaiseAddinStartupComplete();
			PrintRibbon();
			return module;
		}

		private List<Tuple<ADXRibbonTab, ADXRibbonGroup, ADXRibbonButton>> Buttons()
		{
			return (from module in Addins
				from tab in module.RibbonTabs
				from grp in tab.Controls.OfType<ADXRibbonGroup>()
				from button in grp.Controls.OfType<ADXRibbonButton>()
				select Tuple.Create(tab, grp, button)).ToList();
		}

		public void PrintRibbon()
		{
			var n = 0;
			foreach (var module in Addins)
			{
				Out.WriteLine("Ribbon of " + module.AddinName + ":");
				foreach (var tab in module.RibbonTabs)
				{
					var window = (tab.Ribbons & ADXRibbons.msrOutlookMailRead) != 0 ? "Inspector (mail read)" : "Explorer";
					Out.WriteLine("  " + window + " tab \"" + tab.Caption + "\"" + (string.IsNullOrEmpty(tab.IdMso) ? "" : " (on built-in " + tab.IdMso + ")") + " [" + tab.Id + "]");
					foreach (var grp in tab.Controls.OfType<ADXRibbonGroup>())
					{
						Out.WriteLine("    group \"" + grp.Caption + "\" [" + grp.Id + "]");
						foreach (var button in grp.Controls.OfType<ADXRibbonButton>())
							Out.WriteLine("      " + ++n + ". button \"" + button.Caption + "\" [" + button.Id + "]");
					}
				}
			}
		}
		#endregion

		#region Commands
		public string EntryId(string itemPath)
		{
			return Mailbox.EntryIdOf(Mailbox.Resolve(itemPath) ?? throw new FileNotFoundException("No item " + itemPath));
		}

		public const string Help = @"Commands:
  ribbon                  the add-ins' ribbon: tabs, groups, numbered buttons
  folders                 accounts and their folder trees (items, access bits)
  items [<folder>]        the items of a folder (default: the current folder)
  cd <folder>             the explorer's current folder, e.g. cd alice@example.com/Inbox
  select [<item>[; ...]]  the explorer's selection (no argument: nothing selected)
  open <item> | close     opens an item in an inspector / closes it
  click <button>          clicks a ribbon button: its number, Id or caption
  key <shortcut>          presses a keyboard shortcut, e.g. key Ctrl+Shift+F9
  wait <seconds>          lets time pass (the heartbeat runs every minute)
  quit                    closes the explorer and ends
<folder>: <account>/<folder>[/<sub>...] or relative to the current folder.
<item>: <folder>/<file>, a file or #n of the current folder, or an EntryID.";

		/// <summary>Runs one typed command; false after quit.</summary>
		public bool Execute(string line)
		{
			line = (line ?? "quit").Trim();
			var space = line.IndexOf(' ');
			var command = (space < 0 ? line : line.Substring(0, space)).ToLowerInvariant();
			var arg = space < 0 ? "" : line.Substring(space + 1).Trim();
			try
			{
				switch (command)
				{
					case "":
						break;
					case "help":
						Out.WriteLine(Help);
						break;
					case "ribbon":
						PrintRibbon();
						break;
					case "folders":
						foreach (var account in Mailbox.Accounts)
						{
							Out.WriteLine(account.SmtpAddress + " (" + account.UserName + "), categories: " + string.Join(", ", ((Categories)account.Store.Categories).Cast<Category>().Select(c => c.Name + " " + c.Color)));
							PrintFolder((Folder)account.Store.GetRootFolder(), "  ");
						}
						break;
					case "items":
						var folder = arg == "" ? (Folder)_explorer.CurrentFolder : FindFolder(arg);
						Out.WriteLine(Mailbox.Relative(folder.Dir) + ":");
						var i = 0;
						foreach (var item in folder.Items)
							Out.WriteLine("  #" + ++i + " " + Describe(item));
						break;
					case "cd":
						_explorer.CurrentFolder = FindFolder(arg);
						Out.WriteLine("Current folder: " + _explorer.CurrentFolder.FullFolderPath);
						break;
					case "select":
						var items = arg.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(s => FindItem(s.Trim())).ToList();
						if (items.Count > 0)
							_explorer.CurrentFolder = Mailbox.FolderOf(Path.GetDirectoryName(ItemPath(items[0])));
						_explorer.Selection = new Selection(items);
						Out.WriteLine(items.Count == 0 ? "Nothing selected" : "Selected in " + _explorer.CurrentFolder.FullFolderPath + ": " + string.Join("; ", items.Select(Describe)));
						break;
					case "open":
						_inspector = new Inspector { CurrentItem = FindItem(arg) };
						Out.WriteLine("Inspector: " + Describe(_inspector.CurrentItem));
						break;
					case "close":
						_inspector = null;
						break;
					case "click":
						ClickButton(arg);
						break;
					case "key":
						if (!Addins.Any(m => m.PressShortcut(arg)))
							Out.WriteLine("No add-in handles the shortcut " + arg);
						break;
					case "wait":
						Thread.Sleep(TimeSpan.FromSeconds(double.Parse(arg, System.Globalization.CultureInfo.InvariantCulture)));
						break;
					case "quit":
					case "exit":
						// Quitting raises ExplorerClose on every loaded add-in, standing in for
						// the user closing the Outlook window.
						foreach (var module in Addins)
							module.RaiseExplorerClose(_explorer);
						return false;
					default:
						Out.WriteLine("Unknown command " + command + " (help lists them)");
						break;
				}
			}
			catch (Exception e)
			{
				Out.WriteLine("Error: " + e.Message);
			}
			return true;
		}

		private void ClickButton(string arg)
		{
			var numbered = Buttons();
			// By caption the active window's ribbon comes first: the inspector's while one is open.
			var buttons = numbered.OrderBy(b => ((b.Item1.Ribbons & ADXRibbons.msrOutlookMailRead) != 0) == (_inspector == null)).ToList();
			int number;
			// A number counts buttons in the printed ribbon order. An Id or caption takes the
			// first match in the active-window order set above.
			var found = int.TryParse(arg, out number) && number >= 1 && number <= numbered.Count ? numbered[number - 1]
				: buttons.FirstOrDefault(b => b.Item3.Id == arg)
				?? buttons.FirstOrDefault(b => string.Equals(b.Item1.Caption + "/" + b.Item2.Caption + "/" + b.Item3.Caption, arg, StringComparison.OrdinalIgnoreCase))
				?? buttons.FirstOrDefault(b => string.Equals(b.Item3.Caption.Trim(), arg, StringComparison.OrdinalIgnoreCase));
			if (found == null)
			{
				Out.WriteLine("No ribbon button " + arg);
				return;
			}
			var inInspector = (found.Item1.Ribbons & ADXRibbons.msrOutlookMailRead) != 0;
			if (inInspector && _inspector == null)
			{
				Out.WriteLine("That button is on the inspector's ribbon: open a mail first");
				return;
			}
			Out.WriteLine("Clicked \"" + found.Item3.Caption + "\" [" + found.Item3.Id + "] in the " + (inInspector ? "inspector" : "explorer"));
			found.Item3.Click();
		}

		private void PrintFolder(Folder folder, string indent)
		{
			Out.WriteLine(indent + folder.Name + ": " + folder.Items.Count + " item(s), access " + folder.AccessBits + ", " + folder.DefaultItemType);
			var folders = folder.Folders;
			for (var i = 1; i <= folders.Count; i++)
				PrintFolder((Folder)folders[i], indent + "  ");
		}

		private string Describe(object item)
		{
			if (item is MailItem mail)
				return Path.GetFileName(mail.FilePath) + " " + mail.EntryID + " " + mail.ReceivedTime.ToString("yyyy-MM-dd HH:mm") + " [" + mail.Categories + "] " + mail.SenderEmailAddress + " \"" + mail.Subject + "\"";
			var contact = (ContactItem)item;
			return Path.GetFileName(contact.FilePath) + " contact " + contact.FullName + " <" + contact.Email1Address + ">";
		}

		private static string ItemPath(object item)
		{
			return (item as MailItem)?.FilePath ?? ((ContactItem)item).FilePath;
		}

		private string CurrentDir => ((Folder)_explorer.CurrentFolder)?.Dir ?? Mailbox.Root;

		private Folder FindFolder(string spec)
		{
			var path = Mailbox.Resolve(spec) ?? Mailbox.Resolve(Path.Combine(Mailbox.Relative(CurrentDir), spec));
			if (path == null || !Directory.Exists(path) || Mailbox.AccountOf(path) == null)
				throw new DirectoryNotFoundException("No folder " + spec);
			return Mailbox.FolderOf(path);
		}

		private object FindItem(string spec)
		{
			if (spec.StartsWith("#"))
				return ((Folder)_explorer.CurrentFolder).Items[int.Parse(spec.Substring(1))];
			var path = Mailbox.Resolve(spec) ?? Mailbox.Resolve(Path.Combine(Mailbox.Relative(CurrentDir), spec));
			if (path != null && File.Exists(path) && Mailbox.IsItemFile(path))
				return Mailbox.OpenItem(path);
			return Mailbox.GetItemFromId(spec);
		}
		#endregion
	}

	public class Explorer : Ol.Explorer
	{
		public Ol.MAPIFolder CurrentFolder { get; set; }
		/// <summary>
		/// Settable so the select command can change it; in Outlook the selection is read-only and
		/// follows the user's clicks.
		/// </summary>
		public Ol.Selection Selection { get; set; } = new Selection(new List<object>());
	}

	public class Selection : Ol.Selection
	{
		private readonly List<object> _items;

		public Selection(List<object> items)
		{
			_items = items;
		}

		public int Count => _items.Count;

		public object this[object Index] => _items[Convert.ToInt32(Index) - 1];

		public IEnumerator GetEnumerator()
		{
			return _items.GetEnumerator();
		}
	}

	public class Inspector : Ol.Inspector
	{
		public object CurrentItem { get; set; }
	}
}

// Stand-in for Microsoft Outlook: session, accounts, stores, categories, folders and item collections over a mailbox folder.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Ol = Microsoft.Office.Interop.Outlook;

namespace Outlook
{
	/// <summary>The mailbox folder: one sub-folder per account, named by its SMTP address.</summary>
	public class Mailbox
	{
		public static readonly object Sync = new object();

		public Mailbox(Application application, string root)
		{
			Application = application;
			Root = Path.GetFullPath(root);
		}

		public Application Application { get; }
		public string Root { get; }

		public List<Account> Accounts
		{
			get
			{
				return Directory.GetDirectories(Root).Select(Path.GetFileName).Where(n => n.Contains("@"))
					.OrderBy(n => n, StringComparer.Ordinal).Select(n => new Account(this, n)).ToList();
			}
		}

		public string Relative(string path)
		{
			return path.Substring(Root.Length).TrimStart('/').Replace('\\', '/');
		}

		/// <summary>A stable id made from the item's place in the mailbox, so it changes when the item moves.</summary>
		public string EntryIdOf(string path)
		{
			using (var md5 = MD5.Create())
			{
				var hash = md5.ComputeHash(Encoding.UTF8.GetBytes(Relative(path)));
				return "00000000" + BitConverter.ToString(hash).Replace("-", "");
			}
		}

		/// <summary>In the order they came into the folder: the items that the folder's ".order" file records (a move,
		/// a new save or a send adds the name there) after the others, which go by file time to the second, then by name.</summary>
		public IEnumerable<string> ItemFiles(string dir)
		{
			var order = Path.Combine(dir, ".order");
			var arrivals = File.Exists(order) ? File.ReadAllLines(order).ToList() : new List<string>();
			return Directory.GetFiles(dir).Where(IsItemFile).OrderBy(f => arrivals.LastIndexOf(Path.GetFileName(f)))
				.ThenBy(f => File.GetLastWriteTimeUtc(f).Ticks / TimeSpan.TicksPerSecond).ThenBy(f => f, StringComparer.Ordinal);
		}

		/// <summary>Records that the item has just come into its folder, so it comes after every item there.</summary>
		public static void Arrived(string file)
		{
			File.AppendAllText(Path.Combine(Path.GetDirectoryName(file), ".order"), Path.GetFileName(file) + "\n");
		}

		public static bool IsItemFile(string file)
		{
			var ext = Path.GetExtension(file).ToLowerInvariant();
			return ext == ".eml" || ext == ".vcf";
		}

		public object OpenItem(string file)
		{
			return Path.GetExtension(file).ToLowerInvariant() == ".vcf" ? new ContactItem(file) : new MailItem(this, file);
		}

		public Account AccountOf(string path)
		{
			var name = Relative(path).Split('/')[0];
			return Accounts.FirstOrDefault(a => a.SmtpAddress == name);
		}

		public Folder FolderOf(string dir)
		{
			var account = AccountOf(dir);
			return account == null ? null : new Folder(account.Store, dir);
		}

		/// <summary>Finds a folder ("account/Inbox/Sub") or an item ("account/Inbox/x.eml") by its path in the mailbox.</summary>
		public string Resolve(string relative)
		{
			var path = Path.GetFullPath(Path.Combine(Root, relative.Replace('\\', '/').Trim('/')));
			return path.StartsWith(Root + "/", StringComparison.Ordinal) && (Directory.Exists(path) || File.Exists(path)) ? path : null;
		}

		public object GetItemFromId(string entryId)
		{
			foreach (var file in Directory.GetFiles(Root, "*", SearchOption.AllDirectories).Where(IsItemFile))
			{
				if (string.Equals(EntryIdOf(file), entryId, StringComparison.OrdinalIgnoreCase))
					return OpenItem(file);
			}
			throw new COMException("The message you specified cannot be found.", unchecked((int)0x8004010F));
		}
	}

	public class NameSpace : Ol.NameSpace
	{
		private readonly Mailbox _mailbox;

		public NameSpace(Mailbox mailbox)
		{
			_mailbox = mailbox;
		}

		public Ol.Accounts Accounts => new Accounts(_mailbox.Accounts);

		public Ol.Recipient CurrentUser => _mailbox.Accounts.FirstOrDefault()?.CurrentUser;

		public dynamic GetItemFromID(string EntryIDItem, object EntryIDStore = null)
		{
			// The EntryIDStore argument is ignored here, unlike Outlook, which uses it to pick the
			// store to open the item from; the id alone is looked up across every account's
			// directory.
			return _mailbox.GetItemFromId(EntryIDItem);
		}

		public Ol.MAPIFolder GetDefaultFolder(Ol.OlDefaultFolders FolderType)
		{
			// Outlook's GetDefaultFolder goes to the profile's default store, but this stub always
			// takes the first account in ordinal order of the SMTP-named directories, and it
			// throws when the mailbox folder holds none.
			var account = _mailbox.Accounts.FirstOrDefault();
			if (account == null)
				throw new COMException("No mail store is open.");
			return account.Store.GetDefaultFolder(FolderType);
		}
	}

	public class Accounts : Ol.Accounts
	{
		private readonly List<Account> _accounts;

		public Accounts(List<Account> accounts)
		{
			_accounts = accounts;
		}

		public int Count => _accounts.Count;

		public Ol.Account this[object Index] => Index is string name ? _accounts.FirstOrDefault(a => a.DisplayName == name) : _accounts[Convert.ToInt32(Index) - 1];

		public IEnumerator GetEnumerator()
		{
			return _accounts.GetEnumerator();
		}
	}

	public class Account : Ol.Account
	{
		public Account(Mailbox mailbox, string smtpAddress)
		{
			Mailbox = mailbox;
			SmtpAddress = smtpAddress;
			Dir = Path.Combine(mailbox.Root, smtpAddress);
			var nameFile = Path.Combine(Dir, "name.txt");
			UserName = File.Exists(nameFile) ? File.ReadAllText(nameFile).Trim() : smtpAddress;
		}

		public Mailbox Mailbox { get; }
		public string Dir { get; }
		public string SmtpAddress { get; }
		public string DisplayName => SmtpAddress;
		public string UserName { get; }
		public Ol.Recipient CurrentUser => new Recipient(UserName, SmtpAddress, 0);
		public Ol.Store DeliveryStore => Store;
		public Store Store => new Store(this);
	}

	public class Store : Ol.Store
	{
		public Store(Account account)
		{
			Account = account;
		}

		public Account Account { get; }
		public Mailbox Mailbox => Account.Mailbox;
		public string DisplayName => Account.SmtpAddress;
		public Ol.Categories Categories => new Categories(Path.Combine(Account.Dir, "categories.txt"));

		public Ol.MAPIFolder GetRootFolder()
		{
			return new Folder(this, Account.Dir);
		}

		private static readonly Dictionary<Ol.OlDefaultFolders, string> DefaultFolders = new Dictionary<Ol.OlDefaultFolders, string>
		{
			{ Ol.OlDefaultFolders.olFolderDeletedItems, "Deleted Items" },
			{ Ol.OlDefaultFolders.olFolderSentMail, "Sent Items" },
			{ Ol.OlDefaultFolders.olFolderInbox, "Inbox" },
			{ Ol.OlDefaultFolders.olFolderDrafts, "Drafts" },
			{ Ol.OlDefaultFolders.olFolderJunk, "Junk Email" },
		};

		public Folder GetDefaultFolder(Ol.OlDefaultFolders folderType)
		{
			string name;
			// Only these five folder types are known here, so any other type, such as Calendar,
			// Contacts, Outbox or Tasks, throws, where Outlook returns it. A known folder that is
			// missing on disk is created as an empty directory rather than failing.
			if (!DefaultFolders.TryGetValue(folderType, out name))
				throw new COMException("The folder " + folderType + " is not in this store.");
			var dir = Path.Combine(Account.Dir, name);
			Directory.CreateDirectory(dir);
			return new Folder(this, dir);
		}
	}

	/// <summary>The store's master category list, kept as "name TAB color" lines.</summary>
	public class Categories : Ol.Categories, IEnumerable
	{
		private readonly string _file;

		public Categories(string file)
		{
			_file = file;
		}

		private List<Category> List
		{
			get
			{
				if (!File.Exists(_file))
					return new List<Category>();
				return File.ReadAllLines(_file).Where(l => l.Trim() != "").Select(l => l.Split('\t'))
					.Select(p => new Category(p[0], p.Length > 1 ? (Ol.OlCategoryColor)Enum.Parse(typeof(Ol.OlCategoryColor), p[1]) : Ol.OlCategoryColor.olCategoryColorNone)).ToList();
			}
		}

		public object this[object Index]
		{
			get
			{
				var list = List;
				if (Index is string name)
					return list.FirstOrDefault(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase));
				var i = Convert.ToInt32(Index);
				return i >= 1 && i <= list.Count ? list[i - 1] : null;
			}
		}

		public object Add(string Name, object Color = null, object ShortcutKey = null)
		{
			lock (Mailbox.Sync)
			{
				var name = Name;
				if (this[name] != null)
					throw new COMException("A category named " + name + " already exists.");
				// ShortcutKey is ignored, unlike Outlook, which sets the category's shortcut key
				// from it. A Color that is not an OlCategoryColor falls back to none without an
				// error.
				var category = new Category(name, Color is Ol.OlCategoryColor c ? c : Ol.OlCategoryColor.olCategoryColorNone);
				File.AppendAllText(_file, category.Name + "\t" + category.Color + "\n");
				return category;
			}
		}

		public IEnumerator GetEnumerator()
		{
			return List.GetEnumerator();
		}
	}

	public class Category
	{
		public Category(string name, Ol.OlCategoryColor color)
		{
			Name = name;
			Color = color;
		}

		public string Name { get; set; }
		public Ol.OlCategoryColor Color { get; set; }
	}

	/// <summary>A directory of the mailbox; the account's own directory is the store's root folder.</summary>
	public class Folder : Ol.Folder
	{
		public Folder(Store store, string dir)
		{
			Store = store;
			Dir = Path.GetFullPath(dir).TrimEnd('/');
		}

		public Store Store { get; }
		public string Dir { get; private set; }
		public bool IsRoot => Dir == Path.GetFullPath(Store.Account.Dir).TrimEnd('/');

		public string Name
		{
			get { return IsRoot ? Store.DisplayName : Path.GetFileName(Dir); }
			set
			{
				var newDir = Path.Combine(Path.GetDirectoryName(Dir), value);
				Directory.Move(Dir, newDir);
				Dir = newDir;
			}
		}

		public string FullFolderPath => "\\\\" + Store.Mailbox.Relative(Dir).Replace('/', '\\');

		public Ol.OlItemType DefaultItemType
		{
			get
			{
				// Outlook takes a folder's default item type from the kind of folder it was
				// created as. This stub decides by the directory's name alone, so a folder named
				// Contacts at any depth counts as a contacts folder and every other name counts as
				// mail.
				switch (Path.GetFileName(Dir))
				{
					case "Contacts": return Ol.OlItemType.olContactItem;
					case "Calendar": return Ol.OlItemType.olAppointmentItem;
					case "Tasks": return Ol.OlItemType.olTaskItem;
					case "Notes": return Ol.OlItemType.olNoteItem;
					case "Journal": return Ol.OlItemType.olJournalItem;
					default: return Ol.OlItemType.olMailItem;
				}
			}
		}

		public Ol.Folders Folders => new Folders(Directory.GetDirectories(Dir).OrderBy(d => d, StringComparer.Ordinal).Select(d => new Folder(Store, d)).ToList());

		public Ol.Items Items => new Items(Store.Mailbox.ItemFiles(Dir).Select(Store.Mailbox.OpenItem).ToList());

		/// <summary>PR_ACCESS: the directory's owner read bit gives Read, its write bit the changing rights.</summary>
		public int AccessBits
		{
			get
			{
				var permissions = new Mono.Unix.UnixDirectoryInfo(Dir).FileAccessPermissions;
				var bits = 0;
				if ((permissions & Mono.Unix.FileAccessPermissions.UserRead) != 0)
					bits |= 2;
				if ((permissions & Mono.Unix.FileAccessPermissions.UserWrite) != 0)
					bits |= 1 | 4 | 8 | 16 | 32;
				return bits;
			}
		}

		public Ol.PropertyAccessor PropertyAccessor => new PropertyAccessor(tag => tag == "0FF40003" ? AccessBits : null);

		public bool Contains(string path)
		{
			return Path.GetFullPath(path).StartsWith(Dir + "/", StringComparison.Ordinal);
		}
	}

	public class Folders : Ol.Folders
	{
		private readonly List<Folder> _folders;

		public Folders(List<Folder> folders)
		{
			_folders = folders;
		}

		public int Count => _folders.Count;

		/// <summary>
		/// A name that matches no folder gives null here, and an index out of range gives an
		/// ArgumentOutOfRangeException, unlike Outlook, which raises a COMException in both cases.
		/// </summary>
		public Ol.MAPIFolder this[object Index] => Index is string name ? _folders.FirstOrDefault(f => f.Name == name) : _folders[Convert.ToInt32(Index) - 1];
	}

	/// <summary>The items of a folder as they were when the collection was asked for.</summary>
	public class Items : Ol.Items
	{
		private readonly List<object> _items;

		public Items(List<object> items)
		{
			_items = items;
		}

		public int Count => _items.Count;

		public object this[object Index] => _items[Convert.ToInt32(Index) - 1];

		public IEnumerator GetEnumerator()
		{
			return _items.ToList().GetEnumerator();
		}

		/// <summary>Keeps the mails that meet every "[ReceivedTime] op "date"" term of the filter (terms joined by AND).</summary>
		public Ol.Items Restrict(string Filter)
		{
			// Outlook's filter also accepts OR, NOT and conditions on many other properties. This
			// stub throws a COMException when OR or NOT appears anywhere in the text, and it
			// accepts only AND-joined ReceivedTime terms. Items that are not MailItem are always
			// dropped from the result.
			if (Regex.IsMatch(Filter, @"\bOR\b|\bNOT\b", RegexOptions.IgnoreCase))
				throw new COMException("Only AND is supported in the filter: " + Filter);
			var terms = Regex.Matches(Filter, @"\[(\w+)\]\s*(<=|>=|<>|=|<|>)\s*""([^""]*)""").Cast<Match>().ToList();
			if (terms.Count == 0 || terms.Any(t => t.Groups[1].Value != "ReceivedTime"))
				throw new COMException("Cannot parse condition. Error at \"" + Filter + "\".");
			var result = _items.OfType<MailItem>().Where(mail => terms.All(t =>
			{
				var received = mail.ReceivedTime;
				var value = DateTime.Parse(t.Groups[3].Value, CultureInfo.CurrentCulture);
				var compare = new DateTime(received.Year, received.Month, received.Day, received.Hour, received.Minute, 0).CompareTo(value);
				switch (t.Groups[2].Value)
				{
					case "<=": return compare <= 0;
					case ">=": return compare >= 0;
					case "<": return compare < 0;
					case ">": return compare > 0;
					case "=": return compare == 0;
					default: return compare != 0;
				}
			}));
			return new Items(result.Cast<object>().ToList());
		}
	}
}

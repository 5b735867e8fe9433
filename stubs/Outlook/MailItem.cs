// Stand-in for Microsoft Outlook: mail and contact items read from .eml/.vcf files (MimeKit), with their recipients, attachments and MAPI properties.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using MimeKit;
using MimeKit.Utils;
using Ol = Microsoft.Office.Interop.Outlook;

namespace Outlook
{
	/// <summary>Answers the MAPI property tags ("http://schemas.microsoft.com/mapi/proptag/0xTTTTTTTT" or a named string property) an item knows.</summary>
	public class PropertyAccessor : Ol.PropertyAccessor
	{
		private readonly Func<string, object> _read;

		public PropertyAccessor(Func<string, object> read)
		{
			_read = read;
		}

		/// <summary>Proptags are passed on as their 8 hex digits (string types 001E and 001F alike, as "…001E"); named string properties as their name.</summary>
		public dynamic GetProperty(string SchemaName)
		{
			var tag = Regex.Match(SchemaName, @"/proptag/0x([0-9A-Fa-f]{8})$");
			var named = Regex.Match(SchemaName, @"/mapi/string/\{[^}]+\}/(.+)/0x[0-9A-Fa-f]+$");
			var key = tag.Success ? Regex.Replace(tag.Groups[1].Value.ToUpperInvariant(), "001F$", "001E") : named.Success ? named.Groups[1].Value : SchemaName;
			// Only keys the item's read function knows get a value. Properties that Outlook would
			// answer for any mail throw here as if missing.
			var value = _read(key);
			if (value == null)
				throw new COMException("The property \"" + SchemaName + "\" is unknown or cannot be found.", unchecked((int)0x8004010F));
			return value;
		}
	}

	public class MailItem : Ol.MailItem
	{
		private readonly Mailbox _mailbox;
		private MimeMessage _message;
		private bool _changed;

		public MailItem(Mailbox mailbox, string path)
		{
			_mailbox = mailbox;
			FilePath = path;
		}

		/// <summary>A mail that is in no folder yet (CreateItem, CreateItemFromTemplate).</summary>
		public MailItem(Mailbox mailbox, MimeMessage message)
		{
			_mailbox = mailbox;
			_message = message;
			_changed = true;
		}

		/// <summary>The .eml file; null for a mail that is in no folder.</summary>
		public string FilePath { get; private set; }

		public MimeMessage Message => _message ?? (_message = MimeMessage.Load(FilePath));

		public string EntryID => FilePath == null ? null : _mailbox.EntryIdOf(FilePath);

		public Folder Folder => FilePath == null ? null : _mailbox.FolderOf(Path.GetDirectoryName(FilePath));

		public string Subject
		{
			get { return Message.Subject; }
			set { Message.Subject = value; _changed = true; }
		}

		/// <summary>The text part; an HTML-only mail gives its text with the links written out.</summary>
		public string Body
		{
			get
			{
				if (Message.TextBody != null)
					return Message.TextBody;
				if (Message.HtmlBody == null)
					return null;
				var text = Regex.Replace(Message.HtmlBody, @"<a\s[^>]*href\s*=\s*[""']([^""']*)[""'][^>]*>(.*?)</a>", "$2 <$1>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
				return System.Net.WebUtility.HtmlDecode(Regex.Replace(text, "<[^>]*>", ""));
			}
			set
			{
				var text = Message.BodyParts.OfType<TextPart>().FirstOrDefault(p => p.IsPlain && !p.IsAttachment);
				if (text != null)
					text.Text = value;
				else
					AddPart(new TextPart("plain") { Text = value }, true);
				_changed = true;
			}
		}

		private MailboxAddress Sender => Message.From.Mailboxes.FirstOrDefault();

		public string SenderName => Sender == null ? null : string.IsNullOrEmpty(Sender.Name) ? Sender.Address : Sender.Name;

		public string SenderEmailAddress => Sender?.Address;

		Ol.AddressEntry Ol.MailItem.Sender => Sender == null ? null : new AddressEntry(Sender.Address);

		/// <summary>The delivery time: the date of the topmost Received header, else the Date header.</summary>
		public DateTime ReceivedTime
		{
			get
			{
				var received = Message.Headers[HeaderId.Received];
				DateTimeOffset date;
				if (received != null && received.Contains(";") && DateUtils.TryParse(received.Substring(received.LastIndexOf(';') + 1).Trim(), out date))
					return date.LocalDateTime;
				return Message.Date.LocalDateTime;
			}
		}

		/// <summary>Kept in the mail's Keywords header, as Outlook exports categories.</summary>
		public string Categories
		{
			get { return Message.Headers[HeaderId.Keywords]; }
			set
			{
				var categories = string.Join(", ", (value ?? "").Split(',').Select(c => c.Trim()).Where(c => c != ""));
				if (categories == "")
					Message.Headers.Remove(HeaderId.Keywords);
				else
					Message.Headers[HeaderId.Keywords] = categories;
				_changed = true;
			}
		}

		public string To
		{
			get { return Names(Message.To); }
			set { SetAddresses(Message.To, value); }
		}

		public string CC
		{
			get { return Names(Message.Cc); }
			set { SetAddresses(Message.Cc, value); }
		}

		public string BCC
		{
			get { return Names(Message.Bcc); }
			set { SetAddresses(Message.Bcc, value); }
		}

		private static string Names(InternetAddressList list)
		{
			return string.Join("; ", list.Mailboxes.Select(m => string.IsNullOrEmpty(m.Name) ? m.Address : m.Name));
		}

		private void SetAddresses(InternetAddressList list, string value)
		{
			list.Clear();
			if (!string.IsNullOrWhiteSpace(value))
				list.AddRange(InternetAddressList.Parse(value.Replace(';', ',')));
			_changed = true;
		}

		public Ol.Recipients Recipients
		{
			get
			{
				var list = new List<Recipient>();
				foreach (var pair in new[] { Tuple.Create(Message.To, 1), Tuple.Create(Message.Cc, 2), Tuple.Create(Message.Bcc, 3) })
					list.AddRange(pair.Item1.Mailboxes.Select(m => new Recipient(m.Name, m.Address, pair.Item2)));
				return new Recipients(list);
			}
		}

		public Ol.Account SendUsingAccount { get; set; }

		public Ol.Attachments Attachments => new Attachments(this);

		public Ol.PropertyAccessor PropertyAccessor => new PropertyAccessor(ReadProperty);

		private object ReadProperty(string key)
		{
			switch (key)
			{
				case "007D001E": // PR_TRANSPORT_MESSAGE_HEADERS
					if (FilePath == null && Message.Headers[HeaderId.Received] == null)
						return null;
					using (var stream = new MemoryStream())
					{
						Message.Headers.WriteTo(stream);
						return Encoding.UTF8.GetString(stream.ToArray());
					}
				case "001A001E": // PR_MESSAGE_CLASS
					return Message.Headers["X-Message-Class"] ?? "IPM.Note";
				default: // a named string property travels as header "X-Name-With-Dashes"
					return key.Length == 8 ? null : Message.Headers["X-" + key.Replace(' ', '-')];
			}
		}

		/// <summary>Makes the body a multipart/mixed (keeping what it held) and adds the part to it.</summary>
		internal void AddPart(MimeEntity part, bool first = false)
		{
			var mixed = Message.Body as Multipart;
			if (mixed == null || mixed.ContentType.MediaSubtype != "mixed")
			{
				mixed = new Multipart("mixed");
				if (Message.Body != null)
					mixed.Add(Message.Body);
				Message.Body = mixed;
			}
			if (first)
				mixed.Insert(0, part);
			else
				mixed.Add(part);
			_changed = true;
		}

		/// <summary>Writes the mail back to its file; a mail in no folder goes to Drafts.</summary>
		public void Save()
		{
			// Unlike Outlook's store, the mail is written as MIME source to an .eml file through a
			// .tmp file, keeping the old file's write time. A file new to its folder is announced
			// through Mailbox.Arrived.
			lock (Mailbox.Sync)
			{
				if (FilePath == null)
				{
					var account = (SendUsingAccount as Account) ?? _mailbox.Accounts.First();
					FilePath = NewFileName(account.Store.GetDefaultFolder(Ol.OlDefaultFolders.olFolderDrafts).Dir, null);
				}
				if (_changed || !File.Exists(FilePath))
				{
					var temp = FilePath + ".tmp";
					var arrived = !File.Exists(FilePath);
					Message.WriteTo(temp);
					if (File.Exists(FilePath))
					{
						File.SetLastWriteTimeUtc(temp, File.GetLastWriteTimeUtc(FilePath));
						File.Delete(FilePath);
						_mailbox.Application.Log("Saved " + _mailbox.Relative(FilePath) + (Categories == null ? "" : " (categories: " + Categories + ")"));
					}
					File.Move(temp, FilePath);
					if (arrived)
						Mailbox.Arrived(FilePath);
					_changed = false;
				}
			}
		}

		internal static string NewFileName(string dir, string name)
		{
			var stem = name == null ? DateTime.Now.ToString("yyyyMMdd-HHmmss-fff") : Path.GetFileNameWithoutExtension(name);
			var path = Path.Combine(dir, stem + ".eml");
			for (var i = 1; File.Exists(path); i++)
				path = Path.Combine(dir, stem + "-" + i + ".eml");
			return path;
		}

		/// <summary>Moves the file into the folder (saving changes on the way); the moved mail has a new EntryID.</summary>
		public dynamic Move(Ol.MAPIFolder DestFldr)
		{
			lock (Mailbox.Sync)
			{
				var folder = (Folder)DestFldr;
				if (FilePath != null && Path.GetDirectoryName(FilePath) == folder.Dir)
					return this;
				var target = NewFileName(folder.Dir, FilePath == null ? null : Path.GetFileName(FilePath));
				Save();
				var loaded = Message; // read now, so this (now stale) object still shows the mail as it was
				File.Move(FilePath, target);
				File.SetLastWriteTimeUtc(target, DateTime.UtcNow);
				Mailbox.Arrived(target);
				_mailbox.Application.Log("Moved " + _mailbox.Relative(FilePath) + " -> " + _mailbox.Relative(target));
				return new MailItem(_mailbox, target);
			}
		}

		/// <summary>Moves the mail to its store's Deleted Items; from Deleted Items it is gone for good.</summary>
		public void Delete()
		{
			lock (Mailbox.Sync)
			{
				if (FilePath == null)
					return;
				var deleted = _mailbox.AccountOf(FilePath).Store.GetDefaultFolder(Ol.OlDefaultFolders.olFolderDeletedItems);
				if (deleted.Contains(FilePath))
				{
					File.Delete(FilePath);
					_mailbox.Application.Log("Deleted " + _mailbox.Relative(FilePath));
					FilePath = null;
				}
				else
				{
					var moved = (MailItem)Move(deleted);
					FilePath = moved.FilePath;
				}
			}
		}

		/// <summary>Writes the message's own source (whatever format is asked for).</summary>
		public void SaveAs(string Path, object Type = null)
		{
			// Type is ignored here, whereas Outlook writes .msg, text, HTML and other formats by
			// Type. An unchanged mail is copied from its file; otherwise the message is written
			// anew.
			if (FilePath != null && !_changed)
				File.Copy(FilePath, Path, true);
			else
				Message.WriteTo(Path);
		}

		/// <summary>Sends from SendUsingAccount (else the default account): the mail goes to that account's Sent Items.</summary>
		public void Send()
		{
			// Nothing is transmitted, unlike Outlook, which hands the mail to its transport. Here
			// From and Date are rewritten, a Received header is added if missing, and any old file
			// is deleted after the save.
			var account = (SendUsingAccount as Account) ?? _mailbox.Accounts.First();
			Message.From.Clear();
			Message.From.Add(new MailboxAddress(account.UserName == account.SmtpAddress ? null : account.UserName, account.SmtpAddress));
			Message.Date = DateTimeOffset.Now;
			if (Message.Headers[HeaderId.Received] == null)
				Message.Headers.Add(HeaderId.Received, "from localhost by Outlook; " + DateUtils.FormatDate(Message.Date));
			var sent = account.Store.GetDefaultFolder(Ol.OlDefaultFolders.olFolderSentMail);
			lock (Mailbox.Sync)
			{
				var old = FilePath;
				FilePath = NewFileName(sent.Dir, null);
				_changed = true;
				Save();
				if (old != null)
					File.Delete(old);
			}
			_mailbox.Application.Log("Sent \"" + Subject + "\" from " + account.SmtpAddress + " to [" + string.Join(", ", Message.To.Mailboxes.Select(m => m.Address)) + "] cc [" + string.Join(", ", Message.Cc.Mailboxes.Select(m => m.Address)) + "] bcc [" + string.Join(", ", Message.Bcc.Mailboxes.Select(m => m.Address)) + "] with " + Message.Attachments.Count() + " attachment(s) -> " + _mailbox.Relative(FilePath));
		}
	}

	public class Recipients : Ol.Recipients
	{
		private readonly List<Recipient> _recipients;

		public Recipients(List<Recipient> recipients)
		{
			_recipients = recipients;
		}

		public int Count => _recipients.Count;

		public Ol.Recipient this[object Index] => _recipients[Convert.ToInt32(Index) - 1];

		public IEnumerator GetEnumerator()
		{
			return _recipients.GetEnumerator();
		}
	}

	/// <summary>An SMTP recipient (Type: 0 originator, 1 To, 2 Cc, 3 Bcc).</summary>
	public class Recipient : Ol.Recipient
	{
		public Recipient(string name, string address, int type)
		{
			Name = string.IsNullOrEmpty(name) ? address : name;
			Address = address;
			Type = type;
			AddressEntry = new AddressEntry(address);
		}

		public string Name { get; }
		public string Address { get; }
		public int Type { get; set; }
		public Ol.AddressEntry AddressEntry { get; set; }
		/// <summary>
		/// Answers only the one tag that maps to the address; every other tag throws as unknown,
		/// unlike Outlook.
		/// </summary>
		public Ol.PropertyAccessor PropertyAccessor => new PropertyAccessor(tag => tag == "39FE001E" ? Address : null);
	}

	public class AddressEntry : Ol.AddressEntry
	{
		public AddressEntry(string address)
		{
			Address = address;
		}

		public string Address { get; set; }
		/// <summary>
		/// Always SMTP in this stub; Outlook also reports Exchange and other entry types.
		/// </summary>
		public Ol.OlAddressEntryUserType AddressEntryUserType => Ol.OlAddressEntryUserType.olSmtpAddressEntry;

		/// <summary>Not an Exchange mailbox.</summary>
		public Ol.ExchangeUser GetExchangeUser()
		{
			return null;
		}

		/// <summary>
		/// Always null here, even for an address that is in the contacts, unlike Outlook.
		/// </summary>
		public Ol.ContactItem GetContact()
		{
			return null;
		}
	}

	public class Attachments : Ol.Attachments
	{
		private readonly MailItem _mail;

		public Attachments(MailItem mail)
		{
			_mail = mail;
		}

		private List<Attachment> List => _mail.Message.Attachments.Select(p => new Attachment(p)).ToList();

		public int Count => List.Count;

		public Ol.Attachment this[object Index] => List[Convert.ToInt32(Index) - 1];

		public IEnumerator GetEnumerator()
		{
			return List.GetEnumerator();
		}

		/// <summary>Adds a file (by value, its bytes read now) or an Outlook item (embedded as message/rfc822).</summary>
		public Ol.Attachment Add(object Source, object Type = null, object Position = null, object DisplayName = null)
		{
			// Type and Position are ignored, so every file is attached by value at the end.
			// Outlook also takes other attachment types and a position.
			var name = DisplayName as string;
			MimeEntity part;
			if (Source is MailItem mail)
			{
				var stream = new MemoryStream();
				mail.Message.WriteTo(stream);
				stream.Position = 0;
				part = new MessagePart { Message = MimeMessage.Load(stream) };
				part.ContentDisposition = new ContentDisposition(ContentDisposition.Attachment) { FileName = (name ?? mail.Subject) + ".eml" };
			}
			else
			{
				var file = (string)Source;
				var fileName = name ?? System.IO.Path.GetFileName(file);
				part = new MimePart(MimeTypes.GetMimeType(fileName))
				{
					Content = new MimeContent(new MemoryStream(File.ReadAllBytes(file))),
					ContentDisposition = new ContentDisposition(ContentDisposition.Attachment),
					ContentTransferEncoding = ContentEncoding.Base64,
					FileName = fileName
				};
			}
			_mail.AddPart(part);
			return new Attachment(part);
		}
	}

	public class Attachment : Ol.Attachment
	{
		private readonly MimeEntity _part;

		public Attachment(MimeEntity part)
		{
			_part = part;
		}

		public string FileName => _part.ContentDisposition?.FileName ?? (_part as MimePart)?.FileName ?? ((_part as MessagePart)?.Message?.Subject + ".eml");

		/// <summary>The decoded content (an embedded mail as its source).</summary>
		public byte[] Content
		{
			get
			{
				using (var stream = new MemoryStream())
				{
					if (_part is MessagePart message)
						message.Message.WriteTo(stream);
					else
						((MimePart)_part).Content.DecodeTo(stream);
					return stream.ToArray();
				}
			}
		}

		public void SaveAsFile(string Path)
		{
			File.WriteAllBytes(Path, Content);
		}

		/// <summary>
		/// Only the tag mapped to Content answers; other attachment properties that Outlook has
		/// throw as unknown here.
		/// </summary>
		public Ol.PropertyAccessor PropertyAccessor => new PropertyAccessor(tag => tag == "37010102" ? Content : null);
	}

	/// <summary>A .vcf file: a contact, not a mail.</summary>
	public class ContactItem : Ol.ContactItem
	{
		/// <summary>
		/// Only the first FN and EMAIL lines are read; other vCard fields, folded lines and
		/// encodings are not handled.
		/// </summary>
		public ContactItem(string path)
		{
			FilePath = path;
			var lines = File.ReadAllLines(path);
			FullName = lines.Where(l => l.StartsWith("FN", StringComparison.OrdinalIgnoreCase)).Select(l => l.Substring(l.IndexOf(':') + 1)).FirstOrDefault();
			Email1Address = lines.Where(l => l.StartsWith("EMAIL", StringComparison.OrdinalIgnoreCase)).Select(l => l.Substring(l.IndexOf(':') + 1)).FirstOrDefault();
		}

		public string FilePath { get; }
		public string FullName { get; }
		public string Email1Address { get; }
	}
}

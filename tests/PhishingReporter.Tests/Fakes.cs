/*
 * Gives the rule tests Outlook interop objects they can build with plain property values, with no
 * Outlook process needed. Members a rule reads carry settable values, and the rest throw
 * NotSupportedException, so a rule that strays onto them fails loudly. FakeUser is the recipient,
 * its address entry and its Exchange user all at once. FakeFolder answers as its own property
 * accessor.
 */
using Microsoft.Office.Interop.Outlook;

namespace PhishingReporter.Tests
{
	/// <summary>Test doubles for the Outlook objects the account and folder rules read; members no rule reads throw.</summary>
	internal class FakeAccount : Account
	{
		public string DisplayName { get; set; }
		public string UserName => throw new System.NotSupportedException();
		public string SmtpAddress { get; set; }
		public Recipient CurrentUser { get; set; }
		public Store DeliveryStore => throw new System.NotSupportedException();
	}

	internal class FakeUser : Recipient, AddressEntry, ExchangeUser
	{
		/// <summary>
		/// Null makes GetExchangeUser return null, as for a non-Exchange user; otherwise the value
		/// is the user's primary SMTP address.
		/// </summary>
		public string Exchange;
		public string Address { get; set; }
		/// <summary>
		/// Returns the same object and ignores assignments, so
		/// Recipient.AddressEntry.GetExchangeUser() stays on this instance.
		/// </summary>
		public AddressEntry AddressEntry { get => this; set { } }
		public string Name => Address;
		public int Type { get; set; }
		public PropertyAccessor PropertyAccessor => throw new System.NotSupportedException();
		public ContactItem GetContact() => null;
		public ExchangeUser GetExchangeUser() => Exchange == null ? null : this;
		public OlAddressEntryUserType AddressEntryUserType => OlAddressEntryUserType.olExchangeUserAddressEntry;
		public string PrimarySmtpAddress => Exchange;
	}

	internal class FakeFolder : MAPIFolder, PropertyAccessor
	{
		public int Access;
		public OlItemType DefaultItemType { get; set; }
		public Folders Folders => throw new System.NotSupportedException();
		public Items Items => throw new System.NotSupportedException();
		public string Name { get; set; }
		public string FullFolderPath => Name;
		public PropertyAccessor PropertyAccessor => this;
		/// <summary>
		/// Only the one property tag ending in 0x0FF40003 is answered, with Access boxed as object;
		/// any other schema name throws ArgumentException naming it.
		/// </summary>
		public dynamic GetProperty(string schemaName) => schemaName.EndsWith("0x0FF40003") ? (object)Access : throw new System.ArgumentException(schemaName);
	}
}

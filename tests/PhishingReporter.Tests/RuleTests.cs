/*
 * Tests the add-in's helper rules one function at a time, feeding them plain values or the Outlook
 * fakes. The constructor isolates the host first, so no Outlook session or server is involved.
 * Each test shows a rule's order of precedence, its edge cases and what it does on null or
 * malformed input.
 */
using System;
using System.IO;
using Microsoft.Office.Interop.Outlook;
using Newtonsoft.Json;
using PhishingReporter.Dto;
using PhishingReporter.Extensions;
using PhishingReporter.Helper;
using PhishingReporter.Http;
using PhishingReporter.Services.Heartbeat.Dto;
using Xunit;

namespace PhishingReporter.Tests
{
	/// <summary>The add-in's pure rules: no Outlook, no server.</summary>
	public class RuleTests
	{
		public RuleTests()
		{
			Host.Isolate();
		}

		[Theory]
		[InlineData("Inbox", FolderType.Inbox)]
		[InlineData("Gelen Kutusu", FolderType.Inbox)]
		[InlineData("inbox", FolderType.Others)]
		public void FolderTypeOperation_MapsDefaultFolderNames(string name, FolderType expected)
		{
			// Matching is exact and case-sensitive, and a localized default name maps too, so
			// "inbox" in lower case falls to Others.
			Assert.Equal(expected, FolderTypeOperation.GetFolderType(name));
		}

		[Theory]
		[InlineData(2, OlItemType.olMailItem, true)]
		[InlineData(1 | 4 | 8 | 16 | 32, OlItemType.olMailItem, false)]
		[InlineData(63, OlItemType.olContactItem, false)]
		public void FolderAccess_NeedsMailFolderWithReadBit(int access, OlItemType itemType, bool expected)
		{
			// Access 2 with mail items passes; 1|4|8|16|32 = 61 leaves out the 2 bit and fails; 63
			// has the bit but a contact folder still fails.
			Assert.Equal(expected, new FakeFolder { Access = access, DefaultItemType = itemType }.IsFolderAccessible());
		}

		[Theory]
		[InlineData("ex@x.com", "smtp@x.com", "disp@x.com", "cu@x.com", "ex@x.com")]
		[InlineData(null, "smtp@x.com", "disp@x.com", "cu@x.com", "smtp@x.com")]
		[InlineData("Exchange User", " ", "disp@x.com", "cu@x.com", "disp@x.com")]
		[InlineData(null, "Alice", "Alice", "cu@x.com", "cu@x.com")]
		[InlineData(null, "Alice", "Alice", "Alice", null)]
		public void AccountEmailAddress_TakesFirstValidSourceInOrder(string exchange, string smtp, string display, string currentUser, string expected)
		{
			var account = new FakeAccount { SmtpAddress = smtp, DisplayName = display, CurrentUser = new FakeUser { Exchange = exchange, Address = currentUser } };
			// Sources are tried in this order: Exchange primary SMTP, account SMTP, display name,
			// then the current user's address. Blank values and values without '@', such as
			// "Exchange User" or "Alice", are skipped, and null is returned when none is left.
			Assert.Equal(expected, account.EmailAddress());
			// An account with no current user and no usable address yields null instead of
			// throwing.
			Assert.Null(new FakeAccount { SmtpAddress = "Alice" }.EmailAddress());
		}

		[Theory]
		[InlineData("http://127.0.0.1:1/api//", "/heartbeat", "http://127.0.0.1:1/api/heartbeat")]
		[InlineData("a/", "//b/", "a/b/")]
		public void UrlCombine_JoinsWithOneSlash(string left, string right, string expected)
		{
			// Slashes at the joint collapse to one, while the right part's trailing slash stays,
			// so "a/" and "//b/" give "a/b/".
			Assert.Equal(expected, UrlCombine.Combine(left, right));
		}

		[Fact]
		public void RequestInputHelper_StripsWorkspacePrefixFromEmailOnly()
		{
			var request = new HeartbeatRequest { Email = "Google Workspace - a@x.com", HostName = "Google Workspace - h" };
			// The request is changed in place and the same instance is returned; only Email loses
			// the workspace prefix.
			Assert.Same(request, RequestInputHelper.ModifyRequest(request));
			Assert.Equal("a@x.com", request.Email);
			Assert.Equal("Google Workspace - h", request.HostName);
			var noEmail = new BaseRequest { CompanyId = "Google Workspace - c" };
			Assert.Equal("Google Workspace - c", RequestInputHelper.ModifyRequest(noEmail).CompanyId);
			// A null request passes through as null.
			Assert.Null(RequestInputHelper.ModifyRequest<HeartbeatRequest>(null));
		}

		[Fact]
		public void JsonDateTimeConverter_ReadsAndWritesDayMonthYear()
		{
			var settings = new JsonSerializerSettings { Converters = { new JsonDateTimeConverter() } };
			var read = JsonConvert.DeserializeObject<DateTime>("\"07/03/2021 09:05\"", settings);
			Assert.Equal(new DateTime(2021, 3, 7, 9, 5, 0), read);
			// The first field is the day and the second the month, and the value read is marked as
			// UTC.
			Assert.Equal(DateTimeKind.Utc, read.Kind);
			Assert.Equal("\"07/03/2021 09:05\"", JsonConvert.SerializeObject(new DateTime(2021, 3, 7, 9, 5, 0, DateTimeKind.Utc), settings));
			// A local time is converted back to UTC before writing, so both writes produce the
			// same text.
			Assert.Equal("\"07/03/2021 09:05\"", JsonConvert.SerializeObject(new DateTime(2021, 3, 7, 9, 5, 0, DateTimeKind.Utc).ToLocalTime(), settings));

			// Text in another format comes back as it was read.
			var reader = new JsonTextReader(new StringReader("\"2021-03-07\"")) { DateParseHandling = DateParseHandling.None };
			reader.Read();
			// With date parsing off, text that does not fit the day-first format is returned as
			// the string it was.
			Assert.Equal("2021-03-07", new JsonDateTimeConverter().ReadJson(reader, typeof(DateTime), null, JsonSerializer.CreateDefault()));
		}

		[Theory]
		[InlineData("aBcAB", "ab", "x", StringComparison.OrdinalIgnoreCase, "xcx")]
		[InlineData("EXAMPLE", "example", "example", StringComparison.OrdinalIgnoreCase, "example")]
		[InlineData("abab", "ab", null, StringComparison.Ordinal, "")]
		[InlineData("xAB", "ab", "y", StringComparison.Ordinal, "xAB")]
		[InlineData("", "ab", "y", StringComparison.Ordinal, "")]
		public void StringReplace_ReplacesEveryOccurrenceOnce(string input, string oldValue, string newValue, StringComparison comparison, string expected)
		{
			// Called by name: Mono's string has an instance Replace with this signature, which would win.
			Assert.Equal(expected, StringExtensions.Replace(input, oldValue, newValue, comparison));
		}

		[Fact]
		public void StringReplace_RejectsMissingInputs()
		{
			Assert.Throws<ArgumentNullException>(() => StringExtensions.Replace(null, "a", "b", StringComparison.Ordinal));
			Assert.Throws<ArgumentNullException>(() => StringExtensions.Replace("a", null, "b", StringComparison.Ordinal));
			// Null input or a null search value throws ArgumentNullException, while an empty
			// search value throws ArgumentException.
			Assert.Throws<ArgumentException>(() => StringExtensions.Replace("a", "", "b", StringComparison.Ordinal));
		}

		[Fact]
		public void GetHeaderElement_SplitsAddressesAndSanitizes()
		{
			var elements = AddInHelper.GetHeaderElement(new[] { "a@x.com, B <b@y.com>", "\"C\" <\tc@z.com\r\n> trailing", "'d'/%20e@x.com", "<open" });
			// Lists are split on commas and the text inside angle brackets is kept. Quotes, tabs,
			// CR/LF, '/' and trailing text are dropped, and %20 becomes a space, while an unclosed
			// "<open" is kept as it stands.
			Assert.Equal(new[] { "a@x.com", "b@y.com", "c@z.com", "d e@x.com", "<open" }, elements);
		}

		[Fact]
		public void ExceptionExtensions_WalkDepthFirstAndSkipBlankMessages()
		{
			var inner = new InvalidOperationException("inner");
			var first = new Exception("first", inner);
			var blank = new Exception(" ");
			var aggregate = new AggregateException("all", first, blank);
			// The walk is depth-first: the aggregate, then each inner exception's own chain, then
			// the next one, and blank messages are still listed.
			Assert.Equal(new Exception[] { aggregate, first, inner, blank }, aggregate.GetAllExceptions());

			var outer = new Exception("outer", new Exception(" ", inner));
			// Formatting leaves out the inner exception whose message is blank, so only the outer
			// text and the innermost exception remain.
			Assert.Equal(outer.ToString() + Environment.NewLine + inner, outer.ToFormattedString());
		}
	}
}

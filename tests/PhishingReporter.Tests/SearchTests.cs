/*
 * Runs the header, body and attachment search processors against one sample message loaded by path
 * through Host, and checks the comma-joined list of match names each returns. Each test builds
 * filter DTOs, passes them with the mail to Search, and compares the joined result, so the
 * expected strings also fix the order in which names are reported. The constructor starts and
 * configures Host before every test. The attachment test changes one setting per case.
 */
using System.Collections.Generic;
using System.IO;
using PhishingReporter.Dto;
using PhishingReporter.Modules.Search.Attachment;
using PhishingReporter.Modules.Search.Body;
using PhishingReporter.Modules.Search.Header;
using Xunit;

namespace PhishingReporter.Tests
{
	/// <summary>The investigation's header, body and attachment filters on a sample mail read by the Outlook stand-in.</summary>
	public class SearchTests
	{
		/// <summary>
		/// Account, folder and file path of the sample message that every test loads through
		/// Host.Mail.
		/// </summary>
		private const string Invoice = "alice@example.com/Inbox/01-invoice.eml";

		/// <summary>
		/// xUnit creates a new instance for each test, so Start and Configure run before every
		/// test.
		/// </summary>
		public SearchTests()
		{
			Host.Start();
			Host.Configure();
		}

		[Fact]
		public void HeaderSearch_MatchesIpSubjectAddressesAndSenderName()
		{
			var hit = new InvestigationHeaderDto { Ip = "203.0.113.45", Subject = "INVOICE 2026", From = "Support@Paypa1-Secure.example", To = "alice@example.com", Cc = "BOB@example.org", SenderName = "paypal" };
			// One filter matching on six fields yields six names, in this fixed order.
			Assert.Equal("HeaderIp,HeaderSubject,HeaderFrom,HeaderTo,HeaderCc,HeaderSenderName", string.Join(",", new HeaderSearchProcessor().Search(Host.Mail(Invoice), new List<InvestigationHeaderDto> { hit })));

			// Near misses: an IP prefix, the To address as From, the Cc address as To, no Bcc at all.
			var miss = new InvestigationHeaderDto { Ip = "203.0.113.4", Subject = "refund", From = "alice@example.com", To = "bob@example.org", Cc = "alice@example.com", Bcc = "alice@example.com", SenderName = "Alice" };
			// A filter where no field matches is expected to give an empty result.
			Assert.Empty(new HeaderSearchProcessor().Search(Host.Mail(Invoice), new List<InvestigationHeaderDto> { miss }));
		}

		[Fact]
		public void BodySearch_MatchesUrlKeywordAndEveryRegexHit()
		{
			var filters = new List<InvestigationBodyDto>
			{
				new InvestigationBodyDto { Url = "HTTP://paypa1-secure.example/login" },
				new InvestigationBodyDto { Keyword = " verify your ACCOUNT " },
				new InvestigationBodyDto { Regex = @"\b1187\b" },
				new InvestigationBodyDto { Url = "http://example.com", Keyword = "refund", Regex = "^zzz" },
				new InvestigationBodyDto { Url = " ", Keyword = "", Regex = " " }
			};
			// Five filters give four names. The non-matching and blank-only filters add nothing,
			// and the single regex filter is expected to add BodyRegex twice.
			Assert.Equal("BodyUrl,BodyKeyword,BodyRegex,BodyRegex", string.Join(",", new BodySearchProcessor().Search(Host.Mail(Invoice), filters)));
		}

		[Theory]
		[InlineData("true")]
		[InlineData("false")]
		public void AttachmentSearch_MatchesSizeNameHashesAndExtensionInMemoryAndOnDisk(string onTheFly)
		{
			// Both InlineData cases run the same expectations, with on-the-fly attachment
			// processing switched on and off.
			Host.Configure("IsProcessAttachmentOnTheFly", onTheFly);
			var filters = new List<InvestigationAttachmentDto>
			{
				new InvestigationAttachmentDto
				{
					Size = 97, Name = "INVOICE", Md5 = "1cd8ba5a40ef20e4c813ac47a4806d77", Extension = "PDF",
					Sha512 = "1c31bbca47ad9744a35fb44e3433eca5a0bf2ee57f16049ffd6092f4aebb96891dc7c35af6d2605faf8afc563f42971e5345a96c39a92df10a23c5c347d63552"
				},
				new InvestigationAttachmentDto { Size = 96, Name = "receipt", Md5 = "4dd427b9ad762fe69e558c7813c03103", Sha512 = "00", Extension = ".txt" }
			};
			// Only the first filter matches. The second differs in size (96 against 97), name and
			// hashes, so it adds nothing.
			Assert.Equal("AttachmentSize,AttachmentName,AttachmentMd5,AttachmentSha512,AttachmentExtension", string.Join(",", new AttachmentSearchProcessor().Search(Host.Mail(Invoice), filters)));
			// Under either setting, no file named after the attachment is expected to remain in
			// Host.Temp.
			Assert.False(File.Exists(Path.Combine(Host.Temp, "invoice-1187.pdf")));
		}
	}
}

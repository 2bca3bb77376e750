/*
 * Checks that whitelist entries naming directory groups expand to the addresses listed for that id
 * under DirectoryGroups in the settings. A full group entry exempts its members from the spam
 * scan, while a mass-mail-only distribution list exempts them only from mass-mail handling. An id
 * absent from that map expands to no members and is logged, and removing an entry takes effect on
 * the next scan.
 */
using System.Text.Json.Nodes;
using Configuration.SecurityForExchange.Antispam.Engine;
using Configuration.Subsets.SecurityForExchange.Antispam;
using Xunit;

namespace BusinessRules.Antispam.Tests
{
	/// <summary>
	/// Recipient whitelists name directory groups; their members are whitelisted.
	/// </summary>
	public sealed class GroupExpansionTests
	{
		private const string Staff = "0d8f4f7e-3a51-4c59-9a59-5bd1e1a7c001";
		private const string Readers = "0d8f4f7e-3a51-4c59-9a59-5bd1e1a7c002";

		[Fact]
		public void GroupMembersAreWhitelistedRecipientsForAntispamAndForMassMail()
		{
			using (var test = new TestComponent(settings => settings["AntispamComponentSettings"]["DirectoryGroups"] = new JsonObject
			{
				[Staff] = new JsonArray("alice@example.test", "bob@example.test"),
				[Readers] = new JsonArray("carol@example.test")
			}))
			{
				// The third entry names a group that DirectoryGroups does not list.
				PreprocessFilterTests.Whitelist(test,
					new AntispamWhitelistItem { ItemType = AntispamWhitelistItemType.Group, ItemValue = Staff },
					new AntispamWhitelistItem { ItemType = AntispamWhitelistItemType.DistributionList, IsMassMailExclusionOnly = true, ItemValue = Readers },
					new AntispamWhitelistItem { ItemType = AntispamWhitelistItemType.Group, ItemValue = "0d8f4f7e-3a51-4c59-9a59-5bd1e1a7c0ff" });

				// Both recipients belong to Staff, so every recipient is exempt and the message
				// skips the scan.
				var toStaff = test.Scan(TestComponent.Gtube, message => message["Recipients"] = new[] { "alice@example.test", "bob@example.test" });
				Assert.Equal("SkippedFromScan", toStaff.Header("X-KSE-Antispam-InterceptorStatus"));

				var massMailToReaders = test.Scan("STAND-IN-MASS-MAIL-TEST", message => message["Recipients"] = new[] { "carol@example.test" });
				Assert.Equal("White list by recipients is applied to message", massMailToReaders.Header("X-KSE-Antispam-MassMail-Whitelisted"));
				Assert.Contains("0d8f4f7e-3a51-4c59-9a59-5bd1e1a7c0ff expanded to 0 member(s)", test.ReadLog());

				// Index 0 is the Staff entry; once it is gone, alice is scanned again and GTUBE is
				// reported as spam.
				test.Change<IAntispamWhitelistSettings2, AntispamWhitelistSettings>(settings => settings.Items.RemoveAt(0));
				Assert.Equal("KassSpam", test.Scan(TestComponent.Gtube, message => message["Recipients"] = new[] { "alice@example.test" }).Header("X-KSE-Antispam-Status"));
			}
		}
	}
}

/*
 * Each test scans through TestComponent, whose default processor leaves out the licence filter,
 * switches one setting at a time with Change, and then reads headers, the log or the statistics. A
 * filter that skips a message names its reason in the interceptor status header; a GTUBE message
 * that reaches the engine gets KassSpam. Changes last for the rest of a test, so each switch is
 * reset before the next check. Whitelist and CountOf are shared with other test classes; CountOf
 * sums the statistics records whose stored verdict string equals the verdict's name.
 */
using System.Linq;
using BusinessRules.Antispam.Statistics;
using Configuration.SecurityForExchange.Antispam.BusinessRules;
using Configuration.SecurityForExchange.Antispam.Engine;
using Configuration.SecurityForExchange.Updates;
using Configuration.Subsets.SecurityForExchange.Antispam;
using Enterprise.Statistics;
using Enterprise.Statistics.Schema;
using InterceptorContext.MessageProperties;
using Xunit;

namespace BusinessRules.Antispam.Tests
{
	/// <summary>
	/// The filters that take a message out of scanning, and the status header each stamps.
	/// </summary>
	public sealed class PreprocessFilterTests
	{
		/// <summary>
		/// A message taken out of scanning is checked through this header; a scanned one is checked
		/// through X-KSE-Antispam-Status instead.
		/// </summary>
		private const string StatusHeader = "X-KSE-Antispam-InterceptorStatus";

		[Fact]
		public void ProductSwitchesAndOutdatedBasesSkipTheAntispamScan()
		{
			using (var test = new TestComponent())
			{
				test.Change<IAntispamGeneralSettings, AntispamGeneralSettings>(settings => settings.ProtectionEnabled = false);
				var protectionOff = test.Scan(TestComponent.Gtube);
				Assert.Equal("SkippedByProductSettings", protectionOff.Header(StatusHeader));
				Assert.Null(protectionOff.Header("X-KSE-Antispam-Status"));

				// Protection comes back on in the same change that disables the engine, so only
				// the engine switch can cause this skip, and it reports the same status as
				// protection off.
				test.Change<IAntispamGeneralSettings, AntispamGeneralSettings>(settings => { settings.ProtectionEnabled = true; settings.JalsanorEngineDisabled = true; });
				Assert.Equal("SkippedByProductSettings", test.Scan(TestComponent.Gtube).Header(StatusHeader));

				test.Change<IAntispamGeneralSettings, AntispamGeneralSettings>(settings => settings.JalsanorEngineDisabled = false);
				// Each switch is reset before the next one is tried, so no earlier skip is still
				// in force when the outdated bases are checked.
				test.Change<IAntispamUpdateStatusSubset, AntispamUpdateStatusSubset>(status => status.AreBasesOutdated = true);
				Assert.Equal("BasesOutdated", test.Scan(TestComponent.Gtube).Header(StatusHeader));

				test.Change<IAntispamUpdateStatusSubset, AntispamUpdateStatusSubset>(status => status.AreBasesOutdated = false);
				Assert.Equal("KassSpam", test.Scan(TestComponent.Gtube).Header("X-KSE-Antispam-Status"));
			}
		}

		[Fact]
		public void IpWhitelistSkipsClientsOfListedNetworksAndCountsThemAsNotDetected()
		{
			using (var test = new TestComponent())
			{
				Whitelist(test, new AntispamWhitelistItem { ItemType = AntispamWhitelistItemType.ClientIp, ItemValue = "192.0.2.0/24" },
					new AntispamWhitelistItem { ItemType = AntispamWhitelistItemType.ClientIp, ItemValue = "198.51.100.0/40" });

				var listed = test.Scan(TestComponent.Gtube);
				Assert.Equal("SkippedByIpWhitelist", listed.Header(StatusHeader));
				Assert.Contains("ExplicitWhitelistHit", test.ReadLog());
				// A whitelisted client is counted as not detected, unlike a trusted connector,
				// which has a verdict of its own.
				Assert.Equal(1, CountOf(test, AntispamVerdictForStatistics.JALSANOR_STATUS_NOT_DETECTED));

				// The malformed entry is left out, so its network is scanned.
				Assert.Equal("KassSpam", test.Scan(TestComponent.Gtube, message => message["SessionClientAddress"] = "198.51.100.7").Header("X-KSE-Antispam-Status"));
				// An empty client address matches no network, and the message is scanned.
				Assert.Equal("KassSpam", test.Scan(TestComponent.Gtube, message => message["SessionClientAddress"] = "").Header("X-KSE-Antispam-Status"));

				// An IPv6 client is in no IPv4 network, whatever its first bytes; an IPv4-mapped one is its IPv4 address.
				Assert.Equal("KassSpam", test.Scan(TestComponent.Gtube, message => message["SessionClientAddress"] = "c000:201::1").Header("X-KSE-Antispam-Status"));
				Assert.Equal("SkippedByIpWhitelist", test.Scan(TestComponent.Gtube, message => message["SessionClientAddress"] = "::ffff:192.0.2.9").Header(StatusHeader));
			}
		}

		[Fact]
		public void SenderWhitelistMatchesTheEnvelopeOrTheHeaderSender()
		{
			using (var test = new TestComponent())
			{
				// The first entry matches any local part at partner.test; the second exempts its
				// sender from mass-mail handling only.
				Whitelist(test, new AntispamWhitelistItem { ItemType = AntispamWhitelistItemType.Email, IsSender = true, ItemValue = "*@partner.test" },
					new AntispamWhitelistItem { ItemType = AntispamWhitelistItemType.Email, IsSender = true, IsMassMailExclusionOnly = true, ItemValue = "news@outside.test" });

				Assert.Equal("SkippedFromScan", test.Scan(TestComponent.Gtube, message => message["From"] = "Someone@PARTNER.test").Header(StatusHeader));
				Assert.Equal("SkippedFromScan", test.Scan(TestComponent.Gtube, message => message["MimeHeaderFrom"] = "someone@partner.test").Header(StatusHeader));
				Assert.Contains("MessageAddressesAreWhiteListed", test.ReadLog());

				// A mass-mail-only entry does not exempt the sender from the spam scan.
				Assert.Equal("KassSpam", test.Scan(TestComponent.Gtube, message => message["From"] = "news@outside.test").Header("X-KSE-Antispam-Status"));
			}
		}

		[Fact]
		public void RecipientWhitelistAndPostmasterSkipOnlyWhenEveryRecipientIsExempt()
		{
			using (var test = new TestComponent())
			{
				Whitelist(test, new AntispamWhitelistItem { ItemType = AntispamWhitelistItemType.User, ItemValue = " boss@example.test " });

				Assert.Equal("SkippedFromScan", test.Scan(TestComponent.Gtube, message => message["Recipients"] = new[] { "BOSS@example.test" }).Header(StatusHeader));
				// One recipient that is not exempt is enough for the whole message to be scanned.
				Assert.Equal("KassSpam", test.Scan(TestComponent.Gtube, message => message["Recipients"] = new[] { "boss@example.test", "user@example.test" }).Header("X-KSE-Antispam-Status"));

				// A postmaster recipient in an accepted domain is exempt, again regardless of
				// letter case.
				var toPostmaster = test.Scan(TestComponent.Gtube, message => { message["Recipients"] = new[] { "Postmaster@example.test" }; message["AcceptedDomains"] = new[] { "example.test" }; });
				Assert.Equal("SkippedFromScan", toPostmaster.Header(StatusHeader));
				// other.test is not among the accepted domains, so this postmaster is scanned.
				Assert.Equal("KassSpam", test.Scan(TestComponent.Gtube, message => { message["Recipients"] = new[] { "postmaster@other.test" }; message["AcceptedDomains"] = new[] { "example.test" }; }).Header("X-KSE-Antispam-Status"));

				test.Change<IAntispamAdvancedSettings2, AntispamAdvancedSettings>(settings => settings.EnablePostmasterAddressExclusion = false);
				// With the exclusion off, even a bare postmaster is scanned; this check does not
				// show how a bare local part is handled with the exclusion on.
				Assert.Equal("KassSpam", test.Scan(TestComponent.Gtube, message => { message["Recipients"] = new[] { "postmaster" }; message["AcceptedDomains"] = new[] { "example.test" }; }).Header("X-KSE-Antispam-Status"));
			}
		}

		[Fact]
		public void SclAndOutboundRulesLeaveEachMessageToOneInterceptor()
		{
			using (var test = new TestComponent())
			{
				// Outbound protection off: trusted SCL and the routing interceptor are skipped.
				Assert.Null(test.Scan(TestComponent.Gtube, message => message["Scl"] = -1).Header("X-KSE-Antispam-Status"));
				Assert.Null(test.Scan(TestComponent.Gtube, message => message["InterceptorType"] = InterceptorType.Routing).Header("X-KSE-Antispam-Status"));

				// Outbound protection on: routing scans outbound mail only, SMTP everything else.
				test.Change<IAntispamGeneralSettings, AntispamGeneralSettings>(settings => settings.OutboundMailProtectionEnabled = true);
				// Marks the message as outbound: internal origin, an internal sender and an
				// outside recipient.
				void Outbound(System.Collections.Generic.Dictionary<string, object> message)
				{
					message["IsInternalOrigin"] = true;
					message["From"] = "user@example.test";
					message["Recipients"] = new[] { "someone@outside.test" };
				}

				// Outbound mail seen by the SMTP interceptor is left to the routing one, so it
				// gets no engine status.
				Assert.Null(test.Scan(TestComponent.Gtube, Outbound).Header("X-KSE-Antispam-Status"));
				Assert.Equal("KassSpam", test.Scan(TestComponent.Gtube, message => { Outbound(message); message["InterceptorType"] = InterceptorType.Routing; }).Header("X-KSE-Antispam-Status"));
				// Mail that is not outbound gets no status from the routing interceptor.
				Assert.Null(test.Scan(TestComponent.Gtube, message => message["InterceptorType"] = InterceptorType.Routing).Header("X-KSE-Antispam-Status"));
				// Mail released from quarantine is scanned by the routing interceptor even though
				// it is not outbound.
				Assert.Equal("KassSpam", test.Scan(TestComponent.Gtube, message => { message["InterceptorType"] = InterceptorType.Routing; message["IsMessageFromQuarantine"] = true; }).Header("X-KSE-Antispam-Status"));
			}
		}

		[Fact]
		public void TrustedConnectorsSkipTheScanUnlessTheirTrustIsIgnored()
		{
			using (var test = new TestComponent())
			{
				var trusted = test.Scan(TestComponent.Gtube, message => message["IsTrustedConnector"] = true);
				Assert.Equal("SkippedAsTrusted", trusted.Header(StatusHeader));
				// A skip through a trusted connector is counted under its own TRUSTED verdict.
				Assert.Equal(1, CountOf(test, AntispamVerdictForStatistics.JALSANOR_STATUS_TRUSTED));

				test.Change<IAntispamAdvancedSettings2, AntispamAdvancedSettings>(settings => settings.IgnoreConnectionTrust = true);
				// With connection trust ignored, the same message reaches the engine.
				Assert.Equal("KassSpam", test.Scan(TestComponent.Gtube, message => message["IsTrustedConnector"] = true).Header("X-KSE-Antispam-Status"));
			}
		}

		/// <summary>
		/// Appends to the items already loaded instead of replacing them, so repeated calls in one
		/// test add up, and all the items passed go in with a single update.
		/// </summary>
		internal static void Whitelist(TestComponent test, params AntispamWhitelistItem[] items) =>
			test.Change<IAntispamWhitelistSettings2, AntispamWhitelistSettings>(settings => settings.Items.AddRange(items));

		/// <summary>
		/// How many messages today's statistics count under the verdict.
		/// </summary>
		internal static long CountOf(TestComponent test, AntispamVerdictForStatistics verdict) =>
			test.Component.Statistics
				.Load(new StatisticsSchema(typeof(AntispamStatisticsComponentData)), new TimeFrame(System.DateTime.UtcNow.AddMinutes(1)))
				.Where(data => data.StringValue(nameof(AntispamStatisticsComponentData.Verdict)) == verdict.ToString())
				.Sum(data => data.AccumulatedObjectsCount());
	}
}

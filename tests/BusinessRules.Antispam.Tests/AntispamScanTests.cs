/*
 * Checks the antispam scan of TestComponent and what the component does with each verdict: the
 * filter action and Kashell result, the X-KSE-Antispam headers, the subject tag and SCL, backups,
 * event log and scan log entries, and the per-verdict performance counters. Scans go through
 * test.Scan, which takes a body and, optionally, an action that edits the message properties
 * before the scan, such as sender, recipients, client address, origin or interceptor type. Product
 * settings are changed with Change between scans; component settings are passed to the
 * TestComponent constructor. OutboundOnRouting supplies the properties of an outbound message seen
 * on routing for the routing tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Common.Emailing;
using Configuration.SecurityForExchange.Antispam.BusinessRules;
using Configuration.SecurityForExchange.Antispam.Engine;
using Configuration.Subsets.SecurityForExchange.Antispam;
using Enterprise.Common.Kashell;
using Exchange.Scanning.Antispam.Interfaces;
using InterceptorContext;
using InterceptorContext.Containers;
using InterceptorContext.MessageProperties;
using Xunit;

namespace BusinessRules.Antispam.Tests
{
	/// <summary>
	/// The antispam scan behind the licence check, and what the component does with its verdict.
	/// </summary>
	public sealed class AntispamScanTests
	{

		[Fact]
		public void SpamVerdictIsActedOnAsTheSettingsAsk()
		{
			using (var test = new TestComponent())
			{
				// The GTUBE string makes the scan spam by rule, as the Method and Info headers
				// show; with the settings in effect, spam is quarantined, its subject tagged and
				// its SCL set to 9.
				var scanned = test.Scan("Hello\r\n" + TestComponent.Gtube);

				Assert.Equal(FilterAction.Quarantine, scanned.Result.FilterAction);
				Assert.Equal("Removed", scanned.Header("X-KSE-Antispam-InterceptorStatus"));
				Assert.Equal("KassSpam", scanned.Header("X-KSE-Antispam-Status"));
				Assert.Equal("GTUBE", scanned.Header("X-KSE-Antispam-Method"));
				Assert.Equal("100", scanned.Header("X-KSE-Antispam-Rate"));
				Assert.Equal("Rule: GTUBE", scanned.Header("X-KSE-Antispam-Info"));
				Assert.StartsWith("Stand-in engine", scanned.Header("X-KSE-Antispam-Version"));
				Assert.Equal("[!!Spam] Test", scanned.Subject);
				Assert.Equal(9, scanned.Scl);

				// Exactly one JSON backup is written and it carries the Spam verdict; the event
				// log gets event 1025 naming subject, sender, recipient and action.
				var backup = Directory.GetFiles(Path.Combine(test.DataFolder, "backup"), "*.json").Single();
				Assert.Contains("\"Verdict\":\"Spam\"", File.ReadAllText(backup));
				Assert.Contains("1025: Spam: 'Test' from sender@outside.test to user@example.test (Quarantine)", test.ReadLog("eventlog.log"));
				Assert.Contains("KassSpam", test.ReadLog("scans.csv"));
			}
		}

		[Fact]
		public void ProbableSpamKeepsItsRateAndTheMessageIsTagged()
		{
			using (var test = new TestComponent())
			{
				// Probable spam is left in place with DoNothing but still tagged and given SCL 7
				// rather than 9, and no backup folder is created at all.
				var scanned = test.Scan("STAND-IN-PROBABLE-SPAM-TEST");

				Assert.Equal(FilterAction.DoNothing, scanned.Result.FilterAction);
				Assert.Equal(KashellResult.IsTagged, scanned.Result.KashellResult);
				Assert.Equal("[?Probable Spam] Test", scanned.Subject);
				Assert.Equal(7, scanned.Scl);
				Assert.False(Directory.Exists(Path.Combine(test.DataFolder, "backup")));
			}
		}

		[Fact]
		public void BlacklistedSenderAddressOrClientIsDeletedWithoutAnEngineScan()
		{
			using (var test = new TestComponent())
			{
				// One item matches sender addresses by a domain pattern; the other matches client
				// addresses in a range of 256 addresses.
				test.Change<IAntispamBlacklistSettings2, AntispamBlacklistSettings>(settings => settings.Items.AddRange(new[]
				{
					new AntispamBlacklistItem { ItemType = AntispamBlacklistItemType.Email, ItemValue = "*@spammer.test" },
					new AntispamBlacklistItem { ItemType = AntispamBlacklistItemType.Ip, ItemValue = "203.0.113.0/24" }
				}));

				// The sender's domain differs in letter case from the pattern and still matches;
				// the message is deleted and the Info header names the matched sender.
				var byAddress = test.Scan("Hello", message => message["From"] = "bulk@Spammer.test");
				Assert.Equal(FilterAction.Delete, byAddress.Result.FilterAction);
				Assert.Equal("KassBlacklisted", byAddress.Header("X-KSE-Antispam-Status"));
				Assert.Equal("Blacklisted sender: bulk@Spammer.test", byAddress.Header("X-KSE-Antispam-Info"));

				// The default sender is not blacklisted here, so only the client address inside
				// the range matches, and the Info header names that address instead.
				var byClient = test.Scan("Hello", message => message["SessionClientAddress"] = "203.0.113.9");
				Assert.Equal("Blacklisted sender: 203.0.113.9", byClient.Header("X-KSE-Antispam-Info"));
				// The KassBlacklisted counter stays at 0 after both blacklisted messages.
				Assert.Equal(0, test.Component.PerformanceCounters[JalsanorStatus.KassBlacklisted].Value);
			}
		}

		[Fact]
		public void OversizedMessageIsNotScannedAndGoesOnToAntiphishing()
		{
			using (var test = new TestComponent())
			{
				// A limit of 0 KB makes any message too large, so even the GTUBE string goes
				// unscanned: the status reads as incomplete and the message goes on with Continue.
				test.Change<IAntispamPerformanceSettings3, AntispamPerformanceSettings>(settings => settings.MessageMaximumSizeInKb = 0);

				var scanned = test.Scan(TestComponent.Gtube);

				Assert.Equal(FilterAction.Continue, scanned.Result.FilterAction);
				Assert.Equal("KassCheckingIsNotComplete", scanned.Header("X-KSE-Antispam-Status"));
				Assert.Contains("exceeds the maximum (0)", test.ReadLog());
			}
		}

		[Fact]
		public void EngineErrorReadsAsCleanAndATimedOutScanFails()
		{
			using (var test = new TestComponent())
			{
				// An engine error reads as clean, so antiphishing runs next and gives the result.
				var failed = test.Scan("STAND-IN-ENGINE-ERROR-TEST");
				Assert.Equal("SstError", failed.Header("X-KSE-Antispam-Status"));
				Assert.Equal(FilterAction.Continue, failed.Result.FilterAction);
				// The error is counted under SstError and not under the clean verdict.
				Assert.Equal(1, test.Component.PerformanceCounters[JalsanorStatus.SstError].Value);

				// A timeout of 0 seconds makes the GTUBE scan time out: the result is an error, no
				// status header is written, and TimedOutScans goes to 1.
				test.Change<IAntispamPerformanceSettings3, AntispamPerformanceSettings>(settings => settings.TimeoutInSeconds = 0);
				var timedOut = test.Scan(TestComponent.Gtube);
				Assert.Equal(KashellResult.Error, timedOut.Result.KashellResult);
				Assert.Equal("InterceptorFailed", timedOut.Header("X-KSE-Antispam-InterceptorStatus"));
				Assert.Null(timedOut.Header("X-KSE-Antispam-Status"));
				Assert.Equal(1, test.Component.PerformanceCounters.TimedOutScans.Value);
				Assert.Contains("timed out", test.ReadLog());
			}
		}

		[Fact]
		public void RoutingDetectionIsQuarantinedAndBackedUpWhateverTheAction()
		{
			using (var test = new TestComponent())
			{
				// Outbound protection is turned on while the spam action is set to do nothing and
				// to keep no backup. The quarantine and the .eml backup expected below therefore
				// come from routing detection, not from the action settings.
				test.Change<IAntispamGeneralSettings, AntispamGeneralSettings>(settings => settings.OutboundMailProtectionEnabled = true);
				test.Change<IAntispamActionSettings2, AntispamActionSettings>(settings => { settings.Spam.Action = AntispamFilterAction.DoNothing; settings.Spam.BackupMessage = false; });

				var scanned = test.Scan(TestComponent.Gtube, OutboundOnRouting);

				Assert.Equal(FilterAction.Quarantine, scanned.Result.FilterAction);
				Assert.Equal("[!!Spam] Test", scanned.Subject);
				Assert.Single(Directory.GetFiles(Path.Combine(test.DataFolder, "backup"), "*.eml"));
			}
		}

		[Fact]
		public void SilentModeLeavesRoutingDetectionsUntouched()
		{
			// Silent mode is a component setting given at construction, not a Change of product
			// settings.
			using (var test = new TestComponent(settings => settings["AntispamComponentSettings"]["IsSilentOutboundAntispamDetectionEnabled"] = true))
			{
				test.Change<IAntispamGeneralSettings, AntispamGeneralSettings>(settings => settings.OutboundMailProtectionEnabled = true);

				// The message is still detected, as the status header shows, but it is left with
				// DoNothing and an untagged subject.
				var scanned = test.Scan(TestComponent.Gtube, OutboundOnRouting);

				Assert.Equal(FilterAction.DoNothing, scanned.Result.FilterAction);
				Assert.Equal("Test", scanned.Subject);
				Assert.Equal("KassSpam", scanned.Header("X-KSE-Antispam-Status"));
			}
		}

		[Fact]
		public void InternalMailLosesOnlyTheMilderVerdicts()
		{
			using (var test = new TestComponent())
			{
				// A probable-spam verdict on internal mail is let through as clean and the log
				// says it is ignored, yet the scan log still records KassProbableSpam.
				var probableSpam = test.Scan("STAND-IN-PROBABLE-SPAM-TEST", message => message["IsInternalOrigin"] = true);
				Assert.Equal("SstNotDetected", probableSpam.Header("X-KSE-Antispam-Status"));
				Assert.Equal(FilterAction.Continue, probableSpam.Result.FilterAction);
				Assert.Contains("will be ignored for internal mail", test.ReadLog());
				Assert.Contains("\"KassProbableSpam\"", test.ReadLog("scans.csv"));

				// A spam verdict on internal mail is kept, so only the milder verdict is dropped.
				Assert.Equal("KassSpam", test.Scan(TestComponent.Gtube, message => message["IsInternalOrigin"] = true).Header("X-KSE-Antispam-Status"));
			}
		}

		[Fact]
		public void MassMailWhitelistBySenderOrByEveryRecipientClearsTheVerdict()
		{
			using (var test = new TestComponent())
			{
				// Both items apply only to mass mail: one matches a sender address, the other a
				// recipient user.
				PreprocessFilterTests.Whitelist(test,
					new AntispamWhitelistItem { ItemType = AntispamWhitelistItemType.Email, IsSender = true, IsMassMailExclusionOnly = true, ItemValue = "news@outside.test" },
					new AntispamWhitelistItem { ItemType = AntispamWhitelistItemType.User, IsMassMailExclusionOnly = true, ItemValue = "reader@example.test" });

				var bySender = test.Scan("STAND-IN-MASS-MAIL-TEST", message => message["From"] = "news@outside.test");
				Assert.Equal("SstNotDetected", bySender.Header("X-KSE-Antispam-Status"));
				Assert.Equal("White list by sender is applied to message", bySender.Header("X-KSE-Antispam-MassMail-Whitelisted"));

				// The only recipient is whitelisted, so the mass mail verdict is cleared and the
				// header names the recipient list as the reason.
				var byRecipients = test.Scan("STAND-IN-MASS-MAIL-TEST", message => message["Recipients"] = new[] { "reader@example.test" });
				Assert.Equal("White list by recipients is applied to message", byRecipients.Header("X-KSE-Antispam-MassMail-Whitelisted"));

				// One of the two recipients is not whitelisted, so the mass mail verdict stays and
				// the subject is tagged.
				var notAllRecipients = test.Scan("STAND-IN-MASS-MAIL-TEST", message => message["Recipients"] = new[] { "reader@example.test", "user@example.test" });
				Assert.Equal("KassMassMail", notAllRecipients.Header("X-KSE-Antispam-Status"));
				Assert.Equal("[!!Mass Mail] Test", notAllRecipients.Subject);
			}
		}

		[Fact]
		public void EachScanCountsUnderItsVerdict()
		{
			using (var test = new TestComponent())
			{
				// Two GTUBE scans and one clean scan give KassSpam 2, SstNotDetected 1 and
				// TotalScanned 3, with an unused verdict at 0 and ActiveScanningThreads back at 0
				// once the scans return.
				test.Scan(TestComponent.Gtube);
				test.Scan(TestComponent.Gtube);
				test.Scan("Hello");

				var counters = test.Component.PerformanceCounters;
				Assert.Equal(2, counters[JalsanorStatus.KassSpam].Value);
				Assert.Equal(1, counters[JalsanorStatus.SstNotDetected].Value);
				Assert.Equal(0, counters[JalsanorStatus.KassProbableSpam].Value);
				Assert.Equal(3, counters.TotalScanned.Value);
				Assert.Equal(0, counters.ActiveScanningThreads.Value);
			}
		}

		[Fact]
		public void MessagesThatCannotOrNeedNotBeScannedPassUnscanned()
		{
			using (var test = new TestComponent())
			{
				// The request goes straight to BehindLicence.Process with a fresh content id that
				// has no stored content, so the content lookup fails. The message is passed with
				// an error result and the failure is logged.
				var lost = test.BehindLicence.Process(new AntispamTransportProcessorRequest
				{
					PropertySet = new Dictionary<string, object> { ["Subject"] = "Lost", ["Recipients"] = new[] { "user@example.test" } },
					ContentId = Guid.NewGuid()
				});
				Assert.Equal(FilterAction.Pass, lost.ProcessResult.FilterAction);
				Assert.Equal(KashellResult.Error, lost.ProcessResult.KashellResult);
				Assert.Contains("is not in the object store", test.ReadLog());

				// Original headers that carry the antispam signature header make the message pass
				// without a scan, although its body is the GTUBE string. The component adds no
				// headers to it.
				var signed = test.Scan(TestComponent.Gtube, message => message["OriginalHeaders"] = new[] { new MessageHeader { Name = "x-kse-antispam-signature", Value = "product-notification" } });
				Assert.Equal(FilterAction.Pass, signed.Result.FilterAction);
				Assert.Empty(signed.Headers);
			}
		}

		internal static void OutboundOnRouting(System.Collections.Generic.Dictionary<string, object> message)
		{
			// Routing interceptor, internal origin, an internal sender and an external recipient
			// together describe an outbound message on routing.
			message["InterceptorType"] = InterceptorType.Routing;
			message["IsInternalOrigin"] = true;
			message["From"] = "user@example.test";
			message["Recipients"] = new[] { "someone@outside.test" };
		}
	}
}

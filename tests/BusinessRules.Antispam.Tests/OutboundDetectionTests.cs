/*
 * Checks when outbound protection reports a detection to the security-center log: only for mail
 * the routing interceptor scans as outbound. Inbound mail, mail released from quarantine and mail
 * scanned with the silent outbound detection setting on are not reported.
 */
using Configuration.SecurityForExchange.Antispam.BusinessRules;
using Configuration.Subsets.SecurityForExchange.Antispam;
using Xunit;

namespace BusinessRules.Antispam.Tests
{
	/// <summary>
	/// Spam or phishing that leaves the organization through the routing interceptor is reported.
	/// </summary>
	public sealed class OutboundDetectionTests
	{

		[Fact]
		public void RoutingDetectionIsLoggedAndSentToSecurityCenter()
		{
			using (var test = new TestComponent())
			{
				test.Change<IAntispamGeneralSettings, AntispamGeneralSettings>(settings => settings.OutboundMailProtectionEnabled = true);

				test.Scan(TestComponent.Gtube, message => { AntispamScanTests.OutboundOnRouting(message); message["Subject"] = "Outbound"; });

				Assert.Contains("OutboundMailDetected: Security on mail.example.test detected outbound spam or phishing.", test.ReadLog("security-center.log"));
				// The reported subject already carries the spam tag, so the report is written
				// after the message is tagged.
				Assert.Contains("Subject: [!!Spam] Outbound", test.ReadLog("security-center.log"));
				Assert.Contains("[OutboundMail]", test.ReadLog());
			}
		}

		[Fact]
		public void InboundSpamQuarantinedMailAndSilentModeAreNotReported()
		{
			using (var test = new TestComponent())
			{
				test.Change<IAntispamGeneralSettings, AntispamGeneralSettings>(settings => settings.OutboundMailProtectionEnabled = true);

				test.Scan(TestComponent.Gtube);
				test.Scan(TestComponent.Gtube, message => { AntispamScanTests.OutboundOnRouting(message); message["IsMessageFromQuarantine"] = true; });

				// ReadLog returns an empty string when the file is missing, so this passes whether
				// the log was never created or was left empty.
				Assert.Equal(string.Empty, test.ReadLog("security-center.log"));
			}

			// The silent flag is set in the settings JSON before the component is built.
			using (var test = new TestComponent(settings => settings["AntispamComponentSettings"]["IsSilentOutboundAntispamDetectionEnabled"] = true))
			{
				test.Change<IAntispamGeneralSettings, AntispamGeneralSettings>(settings => settings.OutboundMailProtectionEnabled = true);

				test.Scan(TestComponent.Gtube, AntispamScanTests.OutboundOnRouting);

				Assert.Equal(string.Empty, test.ReadLog("security-center.log"));
			}
		}
	}
}

/*
 * Checks, through TestComponent, when the antiphishing scan runs after the antispam scan and what
 * the component does with a phishing verdict. Each test builds a fresh TestComponent in a using
 * block and scans a body that holds one link. It then reads the result, headers, subject and SCL,
 * the backup folder and the log files written under the test's data folder. Settings are changed
 * with Change between scans, so later scans in the same test see the new settings.
 */
using System.IO;
using System.Linq;
using BusinessRules.Antispam.Statistics;
using Configuration.SecurityForExchange.Antispam.BusinessRules;
using Configuration.Subsets.SecurityForExchange.Antispam;
using Enterprise.Common.Kashell;
using InterceptorContext;
using Xunit;

namespace BusinessRules.Antispam.Tests
{
	/// <summary>
	/// The antiphishing scan that follows a clean antispam verdict.
	/// </summary>
	public sealed class AntiphishingTests
	{
		/// <summary>
		/// The linked address is treated as a listed URL, as the PhishingDetectedByDatabase log
		/// entry in the first test shows.
		/// </summary>
		private const string PhishingLink = "<p>Please <a href=\"http://bad.example.test/login?user=1\">log in</a></p>";

		[Fact]
		public void ListedUrlAfterACleanAntispamVerdictIsActedOnAsPhishing()
		{
			using (var test = new TestComponent())
			{
				var scanned = test.Scan(PhishingLink);

				Assert.Equal(FilterAction.Quarantine, scanned.Result.FilterAction);
				Assert.Equal(KashellResult.IsTagged, scanned.Result.KashellResult);
				Assert.Equal("SstNotDetected", scanned.Header("X-KSE-Antispam-Status"));
				Assert.Equal("[!!Phishing] Test", scanned.Subject);
				Assert.Equal(9, scanned.Scl);
				// Single fails the test unless exactly one JSON backup was written for this scan,
				// and that backup must name the phishing verdict and its source.
				var backup = File.ReadAllText(Directory.GetFiles(Path.Combine(test.DataFolder, "backup"), "*.json").Single());
				Assert.Contains("\"Verdict\":\"Phishing\",\"Source\":\"Desktop\"", backup);
				Assert.Contains("1027: Phishing: 'Test'", test.ReadLog("eventlog.log"));
				Assert.Contains("PhishingDetectedByDatabase", test.ReadLog());
				Assert.Equal(1, PreprocessFilterTests.CountOf(test, AntispamVerdictForStatistics.PHISHING));

				// A link to another address gives Continue, so the verdict above came from the
				// listed URL and not from the presence of any link.
				Assert.Equal(FilterAction.Continue, test.Scan("<p><a href=\"http://www.example.test/\">news</a></p>").Result.FilterAction);
			}
		}

		[Fact]
		public void SpamVerdictLeavesNoRoomForAntiphishing()
		{
			using (var test = new TestComponent())
			{
				// The GTUBE test string makes the antispam verdict spam, and the absence of any
				// PhishingDetected log entry shows that antiphishing did not run after it.
				var scanned = test.Scan(PhishingLink + TestComponent.Gtube);

				Assert.Equal("[!!Spam] Test", scanned.Subject);
				Assert.DoesNotContain("PhishingDetected", test.ReadLog());
			}
		}

		[Fact]
		public void CheckerSwitchesChooseWhetherAndHowAntiphishingRuns()
		{
			using (var test = new TestComponent())
			{
				// Without the standard checker the engine extracts no URLs; the MIME parser finds them.
				test.Change<IAntiphishingSettings2, AntiphishingSettings>(settings => settings.UseStandardChecker = false);
				Assert.Equal("[!!Phishing] Test", test.Scan(PhishingLink).Subject);
				Assert.Contains("WmufChecker", test.ReadLog("scans.csv"));

				// With both checkers off, antiphishing is skipped: the subject gets no tag and the
				// interceptor status header says why.
				test.Change<IAntiphishingSettings2, AntiphishingSettings>(settings => settings.UseWmufChecker = false);
				var skipped = test.Scan(PhishingLink);
				Assert.Equal("Test", skipped.Subject);
				Assert.Equal("SkippedByProductSettings", skipped.Header("X-KSE-Antispam-InterceptorStatus"));
			}
		}
	}
}

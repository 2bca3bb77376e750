/*
 * Checks the parts the component builds at start. These are the full transport processor with its
 * licence filter, the antiphishing scanner's URL and heuristic checks, the engine self-test, the
 * KSN timeout of the antiphishing mail checker, and the smoke test and backup of new bases. The
 * licence test passes the full processor to Scan in place of the default BehindLicence one; the
 * other tests call the parts directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Configuration.SecurityForExchange.Antispam.BusinessRules;
using Configuration.Subsets.SecurityForExchange.Antispam;
using Enterprise.Common.Kashell;
using Enterprise.Scanning.Antispam;
using InterceptorContext;
using InterceptorContext.MessageProperties;
using Xunit;

namespace BusinessRules.Antispam.Tests
{
	/// <summary>
	/// The jobs that the start hands to the hosts.
	/// </summary>
	public sealed class StartTests
	{

		[Fact]
		public void TransportScanThroughTheStartMeetsTheRefusedLicenceFirst()
		{
			using (var test = new TestComponent())
			{
				// The full processor runs the licence filter first, and in this test the licence
				// is refused.
				var scanned = test.Scan(TestComponent.Gtube, processor: test.Component.TransportProcessor);

				// A refused licence lets the message pass untouched: it gets no engine status, and
				// the subject stays Test with no tag.
				Assert.Equal(FilterAction.Pass, scanned.Result.FilterAction);
				Assert.Equal("LicenseError", scanned.Header("X-KSE-Antispam-InterceptorStatus"));
				Assert.Null(scanned.Header("X-KSE-Antispam-Status"));
				Assert.Equal("Test", scanned.Subject);
				Assert.Contains("LicenseIsNotFunctional", test.ReadLog());
			}
		}

		[Fact]
		public void UrlCheckAndHeuristicCheckFindListedPhishingUrls()
		{
			using (var test = new TestComponent())
			{
				var scanner = test.Component.AntiphishingScanner;

				var phishing = scanner.ScanUrlWithWmufCheckerOnly("http://bad.example.test/login");
				Assert.Equal(FilterAction.RejectMessage, phishing.FilterAction);
				Assert.Equal(KashellResult.IsTagged, phishing.KashellResult);
				Assert.Equal(FilterAction.Pass, scanner.ScanUrlWithWmufCheckerOnly("http://good.example.test/").FilterAction);

				// Store writes this MIME into the object store behind a From and a Subject header,
				// and the heuristic scan reads it back by its id.
				var contentId = Store(test, "Content-Type: text/html\r\n\r\n<p>Log in <a href=\"https://phishing.example.test/account\">here</a></p>");
				var message = new AntispamTransportMessageProperties(new Dictionary<string, object> { ["Subject"] = "Your account", ["SessionClientAddress"] = "192.0.2.10" });
				var heuristics = scanner.ScanWithHeuristics(message, contentId);
				Assert.Equal(FilterAction.RejectMessage, heuristics.FilterAction);

				var cleanId = Store(test, "Content-Type: text/plain\r\n\r\nSee https://www.example.test/news");
				Assert.Equal(KashellResult.Clean, scanner.ScanWithHeuristics(message, cleanId).KashellResult);
			}
		}

		[Fact]
		public void EngineSelfTestReportsNormalMode()
		{
			using (var test = new TestComponent())
			{
				Assert.True(test.Component.EngineStatusProvider.CheckEngineIsInNormalMode());
			}
		}

		[Fact]
		public void KsnTimeoutIsAppliedAtStartAndOnEverySettingsUpdate()
		{
			using (var test = new TestComponent())
			{
				// Five seconds matches the CloudTimeout of 5 that EngineConfigurationTests reads
				// from the shipped settings, converted to a TimeSpan.
				Assert.Equal(TimeSpan.FromSeconds(5), test.Component.AntiphishingMailChecker.KsnTimeout);

				test.Change<IAntispamAdvancedSettings2, AntispamAdvancedSettings>(settings => settings.CloudTimeout = 7);

				// The settings update alone changes the timeout, without rebuilding the component.
				Assert.Equal(TimeSpan.FromSeconds(7), test.Component.AntiphishingMailChecker.KsnTimeout);
			}
		}

		[Fact]
		public void BasesUpdateIsSmokeTestedAndBackedUpWithoutTheExcludedFiles()
		{
			using (var test = new TestComponent())
			{
				var bases = Path.Combine(test.DataFolder, "new-bases");
				Directory.CreateDirectory(bases);
				// Of these five files, the backup keeps only db.fs and rules.txt; KsnData.XML,
				// db.fsa and DB.FSA.old are left out.
				foreach (var file in new[] { "rules.txt", "KsnData.XML", "db.fsa", "DB.FSA.old", "db.fs" })
				{
					File.WriteAllText(Path.Combine(bases, file), file);
				}

				test.Component.CreateBasesSmokeTester(bases).PerformBasesSmokeTest();
				// Assert.Equal on arrays compares element by element, so Backup must return the
				// names in this order.
				Assert.Equal(new[] { "db.fs", "rules.txt" }, test.Component.CreateBasesBackuper(bases).Backup());
				Assert.True(File.Exists(Path.Combine(test.DataFolder, "bases-backup", "rules.txt")));

				File.Delete(Path.Combine(bases, "db.fs"));
				// Without db.fs the smoke test throws, so that file is required as a compilation
				// artifact.
				Assert.Throws<AntispamCompilationArtifactsNotExistsException>(() => test.Component.CreateBasesSmokeTester(bases).PerformBasesSmokeTest());
			}
		}

		private static Guid Store(TestComponent test, string mime)
		{
			using (var stored = test.Component.ObjectStore.CreateObject())
			{
				stored.Stream.Write(Encoding.UTF8.GetBytes("From: a@outside.test\r\nSubject: Your account\r\n" + mime));
				return stored.Id;
			}
		}
	}
}

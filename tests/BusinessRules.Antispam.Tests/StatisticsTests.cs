/*
 * Scans four bodies, each expected to land under a different verdict, and reads the counts through
 * CountOf.
 */
using BusinessRules.Antispam.Statistics;
using Xunit;

namespace BusinessRules.Antispam.Tests
{
	/// <summary>
	/// Each scanned message is counted under its verdict, with the cloud detections counted again.
	/// </summary>
	public sealed class StatisticsTests
	{
		[Fact]
		public void VerdictsAreCountedWithTheirKsnExtras()
		{
			using (var test = new TestComponent())
			{
				test.Scan("Hello");
				test.Scan(TestComponent.Gtube);
				// The body contains "<a ", so Scan stores it as text/html.
				test.Scan("<a href=\"http://bad.example.test/login\">x</a>");
				test.Scan("STAND-IN-CLOUD-SUSPECT-TEST");

				Assert.Equal(1, PreprocessFilterTests.CountOf(test, AntispamVerdictForStatistics.JALSANOR_STATUS_NOT_DETECTED));
				Assert.Equal(1, PreprocessFilterTests.CountOf(test, AntispamVerdictForStatistics.JALSANOR_STATUS_SPAM));
				Assert.Equal(1, PreprocessFilterTests.CountOf(test, AntispamVerdictForStatistics.PHISHING));
				Assert.Equal(1, PreprocessFilterTests.CountOf(test, AntispamVerdictForStatistics.JALSANOR_STATUS_PROBABLE_SPAM));
				// Four messages give five counts, so at least one message is counted under two
				// verdicts, while nothing is counted under KSN_PHISHING.
				Assert.Equal(1, PreprocessFilterTests.CountOf(test, AntispamVerdictForStatistics.KSN_SPAM));
				Assert.Equal(0, PreprocessFilterTests.CountOf(test, AntispamVerdictForStatistics.KSN_PHISHING));
			}
		}
	}
}

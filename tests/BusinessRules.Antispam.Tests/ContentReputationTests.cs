/*
 * Checks content reputation, which defers a message that the engine suggests to quarantine under a
 * quarantine id. For that id the ContentReputationService answers Defer, then Rescan, then Skip
 * once the rescan is done, and the dashboard statistics count the deferrals. Most tests run
 * through TestComponent with content reputation turned on by Change. The registry test builds
 * ContentReputationQuarantineRegistry alone, with a capacity of 2, a Clock set by the test and a
 * ManualJobs executer. Record expiry and the cleanup job therefore happen only when the test moves
 * the clock and calls Run.
 */
using System;
using System.Linq;
using BusinessRules.Antispam.ContentReputation;
using BusinessRules.Antispam.ContentReputation.Statistics;
using BusinessRules.Antispam.Logging;
using Common.Emailing;
using Configuration.SecurityForExchange.Antispam.BusinessRules;
using Configuration.Subsets.SecurityForExchange.Antispam;
using Enterprise.Common;
using Enterprise.Common.Logging;
using Enterprise.Common.Threading;
using InterceptorContext;
using InterceptorContext.ContentReputation;
using Xunit;

namespace BusinessRules.Antispam.Tests
{
	/// <summary>
	/// Deferring the messages that the engine suggests to quarantine, and rescanning them.
	/// </summary>
	public sealed class ContentReputationTests
	{
		/// <summary>
		/// A body that the engine suggests to quarantine; with content reputation off, the
		/// component tags it as probable spam instead.
		/// </summary>
		private const string CloudSuspect = "STAND-IN-CLOUD-SUSPECT-TEST";

		[Fact]
		public void SuggestedMessageIsDeferredThenRescannedAndItsRecordCleared()
		{
			using (var test = new TestComponent())
			{
				test.Change<IContentReputationSettings, ContentReputationSettings>(settings => settings.IsContentReputationEnabled = true);
				var service = test.Component.ContentReputationService;

				var deferred = test.Scan(CloudSuspect);
				// The deferred message keeps an untagged subject and carries its quarantine id in
				// a header, which the later rescan sends back.
				var quarantineId = Guid.Parse(deferred.Header("X-KSE-QuarantineId"));
				Assert.Equal("Test", deferred.Subject);
				Assert.Contains("Quarantined", test.ReadLog("scans.csv"));
				Assert.Equal(1, Dashboard(test).DeferredMessagesQueueLength);

				// The first query for the id answers Defer and the second answers Rescan, giving
				// back the HELO domain and client address of the deferred message.
				Assert.Equal(MessageContentReputationAction.Defer, service.AnalyzeMessageContentReputation(quarantineId).Action);
				var rescan = service.AnalyzeMessageContentReputation(quarantineId);
				Assert.Equal(MessageContentReputationAction.Rescan, rescan.Action);
				Assert.Equal(("mx.outside.test", "192.0.2.10"), (rescan.HeloDomain, rescan.ClientAddress));

				// The rescan is marked as coming from quarantine and carries the id in its
				// original headers; afterwards the id answers Skip, the queue is empty and the
				// deferral total stays at 1.
				test.Scan(CloudSuspect, message =>
				{
					message["IsMessageFromQuarantine"] = true;
					message["OriginalHeaders"] = new[] { new MessageHeader { Name = "X-KSE-QuarantineId", Value = quarantineId.ToString() } };
				});
				Assert.Equal(MessageContentReputationAction.Skip, service.AnalyzeMessageContentReputation(quarantineId).Action);
				Assert.Equal(0, Dashboard(test).DeferredMessagesQueueLength);
				Assert.Equal(1, Dashboard(test).TotalDeferredMessagesCount);
			}
		}

		[Fact]
		public void RescannedMessageWithoutItsQuarantineIdFailsAndIsLogged()
		{
			using (var test = new TestComponent())
			{
				test.Change<IContentReputationSettings, ContentReputationSettings>(settings => settings.IsContentReputationEnabled = true);

				// A message marked as coming from quarantine but without a quarantine id header
				// fails with an error result and a log entry naming its sender.
				var scanned = test.Scan("Hello", message => message["IsMessageFromQuarantine"] = true);

				Assert.Equal(Enterprise.Common.Kashell.KashellResult.Error, scanned.Result.KashellResult);
				Assert.Contains("Antispam could not process the message from sender@outside.test", test.ReadLog());
			}
		}

		[Fact]
		public void WithoutContentReputationTheVerdictIsActedOnAtOnce()
		{
			using (var test = new TestComponent())
			{
				var scanned = test.Scan(CloudSuspect);

				Assert.Null(scanned.Header("X-KSE-QuarantineId"));
				Assert.Equal("[?Probable Spam] Test", scanned.Subject);
				// With the feature off, the message is tagged as probable spam at once and any id
				// the service has not seen answers Skip.
				Assert.Equal(MessageContentReputationAction.Skip, test.Component.ContentReputationService.AnalyzeMessageContentReputation(Guid.NewGuid()).Action);
			}
		}

		[Fact]
		public void DashboardCountsTodaysDeferralsOfThisServerOnly()
		{
			using (var test = new TestComponent())
			{
				Assert.Equal(0, Dashboard(test).TotalDeferredMessagesCount);

				// The two records whose server name differs from this server's only in letter case
				// are counted; the record for another server is not, so the total is 2.
				test.Component.Statistics.PutData(new AntispamDeferredStatisticsComponentData("MAIL.example.TEST"));
				test.Component.Statistics.PutData(new AntispamDeferredStatisticsComponentData("MAIL.example.TEST"));
				test.Component.Statistics.PutData(new AntispamDeferredStatisticsComponentData("other.example.test"));

				Assert.Equal(2, Dashboard(test).TotalDeferredMessagesCount);
			}
		}

		[Fact]
		public void RegistryRefusesRecordsPastItsCapacityAndDropsOldOnes()
		{
			var clock = new Clock();
			var jobs = new ManualJobs();
			var registry = new ContentReputationQuarantineRegistry(2, new ComponentLogger<ContentReputationQuarantineRegistryEvents>(new LogFile(System.IO.Path.GetTempFileName()), "Test"),
				clock, jobs, TimeSpan.FromHours(1), TimeSpan.FromMinutes(1));
			var first = new MessageRecord(Guid.NewGuid(), MessageState.Defer, "helo", "192.0.2.1");

			// Adding the same record a second time throws rather than returning false.
			Assert.True(registry.TryAddMessageRecord(first));
			Assert.Throws<InvalidOperationException>(() => registry.TryAddMessageRecord(first));
			clock.Now += TimeSpan.FromMinutes(30);
			// Thirty minutes later a second record fills the capacity of 2, so a third is refused
			// with false.
			Assert.True(registry.TryAddMessageRecord(new MessageRecord(Guid.NewGuid(), MessageState.Defer, "helo", "192.0.2.2")));
			Assert.False(registry.TryAddMessageRecord(new MessageRecord(Guid.NewGuid(), MessageState.Defer, "helo", "192.0.2.3")));

			// At one hour the first record is exactly one hour old and the cleanup keeps it. One
			// second later it is dropped, a lookup of its id gives MessageRecord.CleanMessage, and
			// only the second record remains.
			clock.Now += TimeSpan.FromMinutes(30);
			jobs.Run();
			Assert.Same(first, registry.GetMessageRecord(first.QuarantineId));

			clock.Now += TimeSpan.FromSeconds(1);
			jobs.Run();
			Assert.Same(MessageRecord.CleanMessage, registry.GetMessageRecord(first.QuarantineId));
			Assert.Equal(1, registry.GetMessageRecordsCount());

			// Disposing the registry cancels the periodic cleanup job it started.
			registry.Dispose();
			Assert.True(jobs.Canceled);
		}

		private static Common.Dashboard.ContentReputationStatistics Dashboard(TestComponent test) =>
			test.Component.ContentReputationStatisticsProvider.GetContentReputationStatistics();

		/// <summary>
		/// Clock that starts at a fixed UTC time and moves only when the test adds to Now.
		/// </summary>
		private sealed class Clock : ICurrentTimeProvider
		{
			public DateTime Now { get; set; } = new DateTime(2026, 12, 13, 10, 0, 0, DateTimeKind.Utc);

			public DateTime GetCurrentUtcTime() => Now;
		}

		/// <summary>
		/// Keeps the last job given to StartPeriodicJob and ignores the interval, so the job runs
		/// only on Run. It is also the handle it returns, so Cancel sets Canceled.
		/// </summary>
		private sealed class ManualJobs : IDelayedJobExecuter, ICancelableDelayedJob
		{
			private Action _job;

			public bool Canceled { get; private set; }

			public ICancelableDelayedJob StartPeriodicJob(TimeSpan interval, Action job)
			{
				_job = job;
				return this;
			}

			public void Run() => _job();

			public void Cancel() => Canceled = true;
		}
	}
}

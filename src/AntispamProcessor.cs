/*
 * Runs one antispam task from start to finish and writes its outcome back into the task.
 * ProcessTask reads the engine configuration, then calls ScanMessage. ScanMessage can end early
 * for a blacklisted sender or an oversized message; otherwise it runs the engine, then the
 * mass-mail post-processor, and updates counters. For internal mail, some verdicts are then
 * replaced by a clean result. The final result is wrapped in a disposable scan context,
 * subscribers and loggers are notified, and the task receives the filter action along with several
 * fields derived from the result. The class holds only readonly dependencies, so the per-message
 * state lives in locals and the scan context.
 */
using System;
using System.Diagnostics;
using System.Linq;
using BusinessRules.Antispam.AddressMatching;
using BusinessRules.Antispam.ContentReputation;
using BusinessRules.Antispam.Statistics;
using BusinessRules.Scanning;
using BusinessRules.Scanning.Logging;
using Enterprise.Common;
using Enterprise.Common.Collections;
using Enterprise.Common.ExtensionAlgorithms;
using Enterprise.Common.Kashell;
using Enterprise.Common.Localizing;
using Enterprise.Common.Logging;
using Enterprise.Common.Utilities;
using Enterprise.Configuration.Subsets.Updates;
using Enterprise.ObjectStore;
using Enterprise.Scanning.Antiphishing;
using Enterprise.Scanning.Antispam;
using Exchange.Scanning.Antispam.Interfaces;
using InterceptorContext;

namespace BusinessRules.Antispam
{
	public sealed class AntispamProcessor
	{
		private readonly IAntispamScanner _scanner;
		private readonly IBlacklistedAddressChecker _blacklistedAddressChecker;
		private readonly IObjectStore _objectStore;
		private readonly IComponentLogger _logger;
		private readonly IAntispamConfigurationProvider _antispamConfigurationProvider;
		private readonly AntispamTransportScanningLogger _scanningLogger;
		private readonly Common.PerformanceCounters.IPerformanceCounterRepositoryWithVerdicts<JalsanorStatus> _performanceCounterRepository;
		private readonly IResourceProvider _resourceProvider;
		private readonly FilterActionReactiveLogger _filterActionReactiveLogger;
		private readonly IContentReputationSwitcher _contentReputationSwitcher;
		private readonly IAntispamAfterScanProcessor _massMailAfterScanProcessor;

		/// <summary>
		/// Starts as a delegate rather than null, so the invocation in ProcessTask works even when
		/// nobody has subscribed.
		/// </summary>
		public event Action<MessageScanContext<IAntispamTransportMessage, AntispamScanResult>> MessageScanned = Actions.DoNothing;

		public AntispamProcessor(
			IAntispamScanner antispamScanner,
			IBlacklistedAddressChecker blacklistedAddressChecker,
			IAntispamAfterScanProcessor massMailAfterScanProcessor,
			IAntispamConfigurationProvider antispamConfigurationProvider,
			AntispamTransportScanningLogger scanningLogger,
			Common.PerformanceCounters.IPerformanceCounterRepositoryWithVerdicts<JalsanorStatus> performanceCounterRepository,
			IObjectStore objectStore,
			IComponentLogger logger,
			IResourceProvider resourceProvider,
			FilterActionReactiveLogger filterActionReactiveLogger,
			IContentReputationSwitcher contentReputationSwitcher)
		{
			_scanner = antispamScanner;
			_blacklistedAddressChecker = blacklistedAddressChecker;
			_massMailAfterScanProcessor = massMailAfterScanProcessor;
			_scanningLogger = scanningLogger;
			_performanceCounterRepository = performanceCounterRepository;
			_objectStore = objectStore;
			_logger = logger;
			_antispamConfigurationProvider = antispamConfigurationProvider;
			_resourceProvider = resourceProvider;
			_filterActionReactiveLogger = filterActionReactiveLogger;
			_contentReputationSwitcher = contentReputationSwitcher;
		}

		/// <summary>
		/// The stopwatch covers only configuration creation and scanning, because it is stopped
		/// before the override and logging steps. Its elapsed time becomes the context's duration.
		/// </summary>
		public void ProcessTask(AntispamProcessorTask task) 
		{
			var watch = Stopwatch.StartNew();

			var jalsanorConfiguration = _antispamConfigurationProvider.CreateKasConfiguration();
			var originalScanResult = ScanMessage(task.ContentId, task.Message, jalsanorConfiguration);

			watch.Stop();
			
			// The original result is kept beside the overridden one so that LogMessageScanResult
			// can record both statuses.
			var overriddenScanResult = OverrideScanResultIfRequired(task, originalScanResult);

			// The context is disposed only after SetAntispamResult has read its FilterAction, so
			// everything that uses the context stays inside this block.
			using (var scanContext = CreateMessageScanContext(task.Message, task.ContentId, overriddenScanResult, watch))
			{
				// Subscribers are skipped only when content reputation is enabled, the engine
				// suggests quarantine and the message came through the SMTP interceptor.
				// Filter-action logging and the task result still happen in that case.
				if (!QuarantineSuggestedForSmtpAntispamMessage(task, overriddenScanResult))
				{
					MessageScanned(scanContext);
				}

				_filterActionReactiveLogger.Log(scanContext.FilterAction);

				LogMessageScanResult(scanContext, originalScanResult, overriddenScanResult);

				// The cloud flag is a case-insensitive comparison of the engine's Method with
				// "cloud". The heuristic mode is taken from the configuration read before the
				// scan, not a fresh one.
				task.SetAntispamResult(
					scanContext.FilterAction,
					GetKashellResult(overriddenScanResult), 
					(AntispamVerdictForStatistics)overriddenScanResult.EngineResult.Status,
					overriddenScanResult.EngineResult.IsQuarantineSuggested,
					CommonAlgorithms.EqualsIgnoreCase(overriddenScanResult.EngineResult.Method, "cloud"),
					overriddenScanResult.UrlsExtractionWasRequested,
					overriddenScanResult.EngineResult.ExtractedUrls,
					GetHeuristicMailScannerMode(jalsanorConfiguration, overriddenScanResult.EngineResult.NewHeaders));
			}
		}

		/// <summary>
		/// Example: an internal-origin message rated probable spam gets a clean result with
		/// important fields copied, and the replacement is logged. The same verdict on external
		/// mail, or a phishing verdict on internal mail, is returned unchanged.
		/// </summary>
		private AntispamScanResult OverrideScanResultIfRequired(AntispamProcessorTask task, AntispamScanResult originalScanResult)
		{
			AntispamVerdictForStatistics resultStatus = (AntispamVerdictForStatistics)originalScanResult.EngineResult.Status;

			var isInternal = task.Message.IsInternalOrigin() && (resultStatus == AntispamVerdictForStatistics.JALSANOR_STATUS_MASS_MAIL ||
			                                                     resultStatus == AntispamVerdictForStatistics.JALSANOR_STATUS_PROBABLE_SPAM ||
			                                                     resultStatus == AntispamVerdictForStatistics.JALSANOR_STATUS_FORMAL);

			if (isInternal)
			{
				_logger.WriteInformation($"The scan result {originalScanResult.EngineResult} for message {task.Message.MessageId} will be ignored for internal mail.");

				return AntispamScanResult.GetCleanResultWithCopiedImportantFields(originalScanResult);
			}

			return originalScanResult;
		}

		/// <summary>
		/// If either SPF or DNS use is switched off, full validation is reported as disabled
		/// without looking at the headers. Otherwise the mode is read from the headers the engine
		/// added.
		/// </summary>
		private HeuristicMailScannerMode GetHeuristicMailScannerMode(KasConfiguration jalsanorConfiguration, string[] newHeaders)
		{
			if (!jalsanorConfiguration.UseSpf || !jalsanorConfiguration.UseDns)
				return HeuristicMailScannerMode.FullEmailValidationDisabled;

			return HeuristicMailScannerModeHelper.GetHeuristicMailScannerMode(newHeaders);
		}

		private bool QuarantineSuggestedForSmtpAntispamMessage(CoreTask<IAntispamTransportMessage> task, AntispamScanResult scanResult)
		{
			return _contentReputationSwitcher.IsContentReputationEnabled &&
			       scanResult.EngineResult.IsQuarantineSuggested &&
			       task.Message.InterceptorType == MessageProperties.InterceptorType.Smtp;
		}

		/// <summary>
		/// Records the configuration's update issue date, the original status and method, an empty
		/// string in the fourth slot, and the status after any override.
		/// </summary>
		private void LogMessageScanResult(AntispamMessageScanContext messageScanContext, AntispamScanResult originalScanResult, AntispamScanResult overriddenScanResult)
		{
			_scanningLogger.WriteMessageProcessed(
				messageScanContext,
				_antispamConfigurationProvider.UpdateStatus.IssueDate,
				originalScanResult.EngineResult.Status.ToString(),
				originalScanResult.EngineResult.Method,
				String.Empty,
				overriddenScanResult.EngineResult.Status.ToString());
		}

		/// <summary>
		/// The blacklist check comes first, so a blacklisted sender gets a blacklisted result even
		/// when the message is oversized. The size test is strictly greater than, so a message
		/// exactly at the maximum is scanned. Both early returns skip the engine, the counters and
		/// the result logging. Counters use the result after the mass-mail processor, so any status
		/// it substitutes is what gets counted.
		/// </summary>
		private AntispamScanResult ScanMessage(Guid storeObjectId, IAntispamTransportMessage message, KasConfiguration jalsanorConfiguration)
		{
			string blacklistedAddress;

			if (_blacklistedAddressChecker.IsSenderBlacklisted(message, out blacklistedAddress))
			{
				return AntispamScanResult.GetBlacklisted(blacklistedAddress);
			}

			if (message.Size > _antispamConfigurationProvider.MaximumMessageSizeInBytes)
			{
				_logger.WriteInformation("The message (Id = " + message.MessageId + "; Subject = '" + message.Subject + "') will not be processed by antispam engine " +
				                         string.Format("because its size ({0}) exceeds the maximum ({1}).", message.Size, _antispamConfigurationProvider.MaximumMessageSizeInBytes));

				return AntispamScanResult.MessageSizeExceeded;
			}
			
			var antispamScanSettings = AntispamScanSettings.CreateWithoutMimePartExtractingSettings(
				jalsanorConfiguration,
				CreateFilterOptionsForMessage(message),
				_antispamConfigurationProvider.Timeout,
				_antispamConfigurationProvider.UseStandardPhishingChecker);

			var scanResult = ExecuteScan(storeObjectId, message, antispamScanSettings);

			scanResult = _massMailAfterScanProcessor.ProcessScanResult(scanResult, message);

			// A timed-out scan increments only the timeout counter, not a per-status counter. It
			// also gets an extra error-level log entry below.
			if (scanResult.IsScanTimedOut == false)
			{
				_performanceCounterRepository[scanResult.EngineResult.Status].Increment();
			}
			else
			{
				_performanceCounterRepository.TimedOutScans.Increment();
			}
			
			_logger.Write(scanResult, message.Subject);

			if (scanResult.IsScanTimedOut)
			{
				_logger.Write(EventSeverity.Error, _resourceProvider.GetString_Service_BusinessRules_Antispam_ScanIsTimedOut(message.Subject));
			}

			return scanResult;
		}

		/// <summary>
		/// Combines the provider's general options with one extra option chosen by whether the
		/// message is of internal origin. Yield wraps that single option so it can be appended.
		/// </summary>
		private FilterOption[] CreateFilterOptionsForMessage(IAntispamTransportMessage message)
		{
			return _antispamConfigurationProvider
				.CreateFilterOptions()
				.Concat(_antispamConfigurationProvider.GetFilterOptionForOutboundMessage(message.IsInternalOrigin()).Yield())
				.ToArray();
		}
		
		/// <summary>
		/// When the guarded handler passes an exception to the callback, the exception is logged
		/// and the scan yields AntispamScanResult.Error instead of propagating.
		/// </summary>
		private AntispamScanResult ExecuteScan(Guid storeObjectId, ISmtpTransportMessage message, AntispamScanSettings settings)
		{
			return ExceptionHandling.CriticalExceptionSafeHandle(
				() => _scanner.Scan(storeObjectId, CreateEnvelope(message), settings, message.Subject),
				exception =>
				{
					_logger.WriteException(exception);

					return AntispamScanResult.Error;
				});
		}

		private Envelope CreateEnvelope(ISmtpTransportMessage message)
		{
			// The second envelope argument is passed as null. The client address comes from the
			// message's safe accessor, and every recipient address is included.
			var envelope = new Envelope(message.GetSafeSessionClientAddress(), null, message.SessionHelloDomain, message.From, message.GetAllRecipientEmailAddresses());

			_logger.Write(envelope, message.Subject);

			return envelope;
		}

		/// <summary>
		/// Checks run in order: bad format wins first, then SstError or a timeout gives Error, then
		/// the five listed statuses give IsTagged, and anything else stays Clean. For example, a
		/// timed-out scan with status KassMassMail maps to Error, not IsTagged.
		/// </summary>
		private static KashellResult GetKashellResult(AntispamScanResult scanResult)
		{
			var aggregatedJalsanorStatus = scanResult.EngineResult.Status;
			var kashellResult = KashellResult.Clean;

			if (aggregatedJalsanorStatus == JalsanorStatus.JALSANOR_STATUS_BAD_FORMAT)
			{
				kashellResult = KashellResult.IsBadFormat;
			}
			else if (aggregatedJalsanorStatus == JalsanorStatus.SstError || scanResult.IsScanTimedOut)
			{
				kashellResult = KashellResult.Error;
			}
			else if (aggregatedJalsanorStatus == JalsanorStatus.KassFormal || aggregatedJalsanorStatus == JalsanorStatus.KassProbableSpam || aggregatedJalsanorStatus == JalsanorStatus.KassMassMail || aggregatedJalsanorStatus == JalsanorStatus.JALSANOR_STATUS_SUSPICIOUS || aggregatedJalsanorStatus == JalsanorStatus.JALSANOR_STATUS_PHISHING)
			{
				kashellResult = KashellResult.IsTagged;
			}

			return kashellResult;
		}

		private AntispamMessageScanContext CreateMessageScanContext(IAntispamTransportMessage message, Guid storeObjectId, AntispamScanResult scanResult, Stopwatch watch)
		{
			// The store object is not opened here; the context receives a delegate that opens it
			// only when invoked.
			return new AntispamMessageScanContext(message, scanResult, () => _objectStore.OpenObject(storeObjectId), watch.Elapsed);
		}
	}
}

/*
 * Runs antiphishing and WMUF URL checks on transport messages and turns the outcome into filter
 * actions, logs and statistics. ProcessTask is the main path: it times CheckMailForPhishing and
 * wraps the result in a disposable AntiphishingMessageScanContext. It then raises MessageScanned,
 * writes the scanning and reactive-test logs, and stores the result on the task. Each scan path
 * builds check parameters from configuration, calls the mail checker, validates the verdict
 * against its detected URLs and logs detections. Two extra entry points scan a single URL or a
 * parsed message and return a ProcessResult directly.
 */
using BusinessRules.Antispam.Antiphishing.Logging;
using BusinessRules.Antispam.Statistics;

using BusinessRules.Scanning;

using Configuration.SecurityForExchange.Antispam.BusinessRules;

using Enterprise.Antiphishing.Interfaces;
using Enterprise.Common;
using Enterprise.Common.Logging;
using Enterprise.ObjectStore;
using Enterprise.Scanning.Antiphishing;
using Enterprise.Scanning.Antispam;

using InterceptorContext;

using InterceptorContext.MessageProperties;



using System;
using System.Diagnostics;
using System.Linq;

namespace BusinessRules.Antispam.Antiphishing
{
    public sealed class AntiphishingProcessor : IKashellAntiphishingScanner, IAntiphishingProcessor
    {
        private readonly IObjectStore _objectStore;
        private readonly IAntiphishingMailChecker _antiphishingMailChecker;
        private readonly IMimeParser _mimeParser;
        private readonly IAntispamConfigurationProvider _antispamConfigurationProvider;
        private readonly IComponentLogger _antiphishingComponentLogger;
        private readonly AntiphishingTransportScanningLogger _scanningLogger;
        private readonly IComponentLogger<AntiphishingProcessorEvents> _reactiveTestsLogger;
        private readonly FilterActionReactiveLogger _filterActionReactiveLogger;

        /// <summary>
        /// The event starts with a do-nothing handler, so ProcessTask can raise it without a null
        /// check when nobody has subscribed.
        /// </summary>
        public event Action<MessageScanContext<IAntispamTransportMessage, AntiphishingScanResult>> MessageScanned = Actions.DoNothing;

        public AntiphishingProcessor(IObjectStore objectStore,
            IAntiphishingMailChecker antiphishingMailChecker,
            IMimeParser mimeParser,
            IAntispamConfigurationProvider antispamConfigurationProvider,
            IComponentLogger antiphishingComponentLogger,
            AntiphishingTransportScanningLogger scanningLogger,
            IComponentLogger<AntiphishingProcessorEvents> reactiveTestsLogger,
            FilterActionReactiveLogger filterActionReactiveLogger)
        {
            _objectStore = objectStore;
            _antiphishingMailChecker = antiphishingMailChecker;
            _mimeParser = mimeParser;
            _antispamConfigurationProvider = antispamConfigurationProvider;
            _antiphishingComponentLogger = antiphishingComponentLogger;
            _scanningLogger = scanningLogger;
            _reactiveTestsLogger = reactiveTestsLogger;
            _filterActionReactiveLogger = filterActionReactiveLogger;
        }

        /// <summary>
        /// Checks one URL with the WMUF checker alone, in full heuristic mode. No body parts,
        /// attachments, subject or client address are passed, and antiphishing KSN is disabled. A
        /// phishing result becomes RejectMessage and anything else becomes Pass. Unlike
        /// ProcessTask, exceptions from the checker are not caught here.
        /// </summary>
        public ProcessResult ScanUrlWithWmufCheckerOnly(string url)
        {
            var result = _antiphishingMailChecker.CheckMail(new AntiphishingCheckMailParametersWithExternalExtractedMimeParts(Enterprise.Common.Collections.EmptyArray<Guid>.Instance,
                Enterprise.Common.Collections.EmptyArray<Enterprise.Common.Mailing.AntispamMessageAttachment>.Instance,
                new AntiphishingCheckMailParameters(string.Empty, new [] { url }, string.Empty, new AntiphishingKsnSettings(false, false), CreateWmufKsnSettings(), AntiphishingScanningType.WmufChecker, HeuristicMailScannerMode.Full, true)));
            CheckMailCheckingResultInvariant(result);
            WriteMailCheckingResultToProductLog(result);
            return new ProcessResult(result.GetKashellResult(), result.IsPhishingDetected() ? FilterAction.RejectMessage : FilterAction.Pass, string.Empty);
        }

        /// <summary>
        /// The stored content is parsed to get its URLs. The scan then always uses
        /// AntiphishingAndWmufAtOnce in lightweight mode, while the WMUF flag still follows
        /// UseWmufPhishingChecker. The filter action is RejectMessage on detection, otherwise Pass.
        /// </summary>
        public ProcessResult ScanWithHeuristics(AntispamTransportMessageProperties message, Guid contentId)
        {
            var parsingMailResult = _mimeParser.ParseMime(contentId, Guid.Empty);

            var urlsForScanning = parsingMailResult.ExtractedUrls;
            var result = _antiphishingMailChecker.CheckMail(new AntiphishingCheckMailParametersWithExternalExtractedMimeParts(message.ObjectStoredMailBodyIds, message.Attachments,
                new AntiphishingCheckMailParameters(message.Subject,
                urlsForScanning,
                    message.GetSafeSessionClientAddress(),
                    CreateAntiphishingKsnSettings(), CreateWmufKsnSettings(), AntiphishingScanningType.AntiphishingAndWmufAtOnce, HeuristicMailScannerMode.LightweightScanning, _antispamConfigurationProvider.UseWmufPhishingChecker)));

            CheckMailCheckingResultInvariant(result);
            WriteMailCheckingResultToProductLog(result);

            return new ProcessResult(result.GetKashellResult(), result.IsPhishingDetected() ? FilterAction.RejectMessage : FilterAction.Pass, string.Empty);
        }

        public void ProcessTask(AntispamProcessorTask task)
        {
            // Reactive-test events bracket the processing: Started here, then Succeeded at the end
            // of the try block, or Failed in the catch.
            _reactiveTestsLogger.Write(AntiphishingProcessorEvents.MessageProcessingStarted);
            try
            {
                var stopwatch = Stopwatch.StartNew();
                // The issue date is captured before scanning, and this copy is the one passed to
                // the scanning log.
                var antispamAndAntiphishingBasesIssueDate = _antispamConfigurationProvider.UpdateStatus.IssueDate;
                // Exceptions handled inside CheckMailForPhishing become an Error result rather
                // than escaping, so timing, logging and setting the task result still happen.
                var scanResult = CheckMailForPhishing(task);
                stopwatch.Stop();

                // The context holds a lazy opener for the stored content. It is disposed only
                // after the result has been stored on the task.
                using (var messageScanContext = CreateMessageScanContext(task.Message, scanResult, task.ContentId, stopwatch.Elapsed))
                {
                    // Subscribers run before logging and before the task result is set. An
                    // exception from a handler therefore reaches the catch below and is reported
                    // as MessageProcessingFailed.
                    MessageScanned(messageScanContext);
                    LogMessageProcessingResult(messageScanContext, antispamAndAntiphishingBasesIssueDate);
                    _filterActionReactiveLogger.Log(messageScanContext.FilterAction);
                    _reactiveTestsLogger.Write(AntiphishingProcessorEvents.MessageProcessingSucceeded);
                    task.SetAntiphishingResult(
                        messageScanContext.FilterAction,
                        messageScanContext.ScanResult.MailCheckingResult.GetKashellResult(),
                        GetVerdictForStatistics(scanResult),
                        messageScanContext.ScanResult.MailCheckingResult.IsDetectedByKsn());
                }
            }
            catch (Exception)
            {
                // The failure event is logged and the exception is rethrown, so the caller still
                // sees the original exception.
                _reactiveTestsLogger.Write(AntiphishingProcessorEvents.MessageProcessingFailed);
                throw;
            }
        }

        /// <summary>
        /// Detection takes precedence: a result that is both detected and a checking failure is
        /// logged as Detected.
        /// </summary>
        private void LogMessageProcessingResult(AntiphishingMessageScanContext messageScanContext, DateTime? antispamAndAntiphishingBasesIssueDate)
        {
            string verdict;
            if (messageScanContext.ScanResult.MailCheckingResult.IsPhishingDetected())
            {
                verdict = "Detected";
            }
            else if (messageScanContext.ScanResult.MailCheckingResult.IsMailCheckingFailure())
            {
                verdict = "Error";
            }
            else
            {
                verdict = "Clean";
            }
            _scanningLogger.WriteMessageProcessed(messageScanContext,
                antispamAndAntiphishingBasesIssueDate,
                verdict,
                messageScanContext.ScanResult.MailCheckingResult.GetDetectionMethod(),
                messageScanContext.ScanResult.ScanningType.ToString(),
                null);
        }

        private AntiphishingScanResult CheckMailForPhishing(AntispamProcessorTask processorTask)
        {
            // A handled exception is written to the component log and replaced by a result with an
            // Error MIME verdict, no checked URLs and a clean subject. That result carries the
            // current issue date and scanning type WmufChecker.
            return ExceptionHandling.CriticalExceptionSafeHandle(() => CheckMimePartsForPhishing(processorTask),
                exception =>
                {
                    _antiphishingComponentLogger.WriteException(exception);
                    return new AntiphishingScanResult(new MailCheckingResult(
                        new CumulativeMimePartsCheckingResult(MimePartsPhishingCheckingResult.Error, Enumerable.Empty<CheckedUrl>()),
                        CumulativeSubjectCheckingResult.Clean),
                    _antispamConfigurationProvider.UpdateStatus.IssueDate, AntiphishingScanningType.WmufChecker);
                });
        }

        private AntiphishingScanResult CheckMimePartsForPhishing(AntispamProcessorTask processorTask)
        {
            // URLs already extracted for the task are reused. Otherwise, the stored content is
            // parsed again to obtain them.
            var urlsForScanning = processorTask.WasUrlsExtractionRequested
                                  ? processorTask.ExtractedUrls
                                  : _mimeParser.ParseMime(processorTask.ContentId, Guid.Empty).ExtractedUrls;

            // The chosen type is used for the check and is also recorded in the returned scan
            // result.
            var antiphishingScanningType = GetAntiphishingScanningType(processorTask);

            var mailCheckingResult = _antiphishingMailChecker.CheckMail(new AntiphishingCheckMailParametersWithExternalExtractedMimeParts(
                processorTask.Message.ObjectStoredMailBodyIds,
                processorTask.Message.Attachments,
                new AntiphishingCheckMailParameters(processorTask.Message.Subject, 
                    urlsForScanning, 
                    processorTask.Message.GetSafeSessionClientAddress(),
                    CreateAntiphishingKsnSettings(), 
                    CreateWmufKsnSettings(), 
                    antiphishingScanningType, 
                    processorTask.HeuristicMailScannerMode, 
                    _antispamConfigurationProvider.UseWmufPhishingChecker)));
            CheckMailCheckingResultInvariant(mailCheckingResult);
            WriteMailCheckingResultToProductLog(mailCheckingResult);
            // The issue date is read again here, after the check. ProcessTask logs its own earlier
            // copy instead.
            return new AntiphishingScanResult(mailCheckingResult, _antispamConfigurationProvider.UpdateStatus.IssueDate, antiphishingScanningType);
        }


        /// <summary>
        /// Three cases: with UseStandardPhishingChecker off, the result is WmufChecker in any mode.
        /// With it on and Full mode, the result is DesktopAntiphishing. With it on and any other
        /// mode, the result is AntiphishingAndWmufAtOnce.
        /// </summary>
        private AntiphishingScanningType GetAntiphishingScanningType(AntispamProcessorTask processorTask)
        {
            if (!_antispamConfigurationProvider.UseStandardPhishingChecker)
            {
                return AntiphishingScanningType.WmufChecker;
            }

            if (processorTask.HeuristicMailScannerMode == HeuristicMailScannerMode.Full)
            {
                return AntiphishingScanningType.DesktopAntiphishing;
            }

            return AntiphishingScanningType.AntiphishingAndWmufAtOnce;
        }

        /// <summary>
        /// The checks are independent, so one result can write several events, such as Database and
        /// Ksn verdicts plus a silent detect. Only a detected result goes to the product log, as an
        /// AlertDetect.
        /// </summary>
        private void WriteMailCheckingResultToProductLog(MailCheckingResult mailCheckingResult)
        {
            if (mailCheckingResult.IsPhishingDetected())
            {
                _antiphishingComponentLogger.Write(EventSeverity.AlertDetect, mailCheckingResult);
            }

            if (mailCheckingResult.HasWmufOrAntiphishingVerdict(AntiphishingScanVerdict.Database))
            {
                _reactiveTestsLogger.Write(AntiphishingProcessorEvents.PhishingDetectedByDatabase);
            }

            if (mailCheckingResult.HasWmufOrAntiphishingVerdict(AntiphishingScanVerdict.Ksn))
            {
                _reactiveTestsLogger.Write(AntiphishingProcessorEvents.PhishingDetectedByKsn);
            }

            if (mailCheckingResult.HasWmufOrAntiphishingVerdict(AntiphishingScanVerdict.Heuristic))
            {
                _reactiveTestsLogger.Write(AntiphishingProcessorEvents.PhishingDetectedByHeuristic);
            }

            if (mailCheckingResult.MimePartsCheckingResult.PhishingCheckingResult.HasSilentDetect)
            {
                _reactiveTestsLogger.Write(AntiphishingProcessorEvents.PhishingSilentDetect);
            }
        }

        private static AntispamVerdictForStatistics GetVerdictForStatistics(AntiphishingScanResult scanResult)
        {
            // Anything not detected, including a checker Error, is counted as not detected in
            // statistics.
            return scanResult.MailCheckingResult.IsPhishingDetected() ? AntispamVerdictForStatistics.PHISHING : AntispamVerdictForStatistics.JALSANOR_STATUS_NOT_DETECTED;
        }

        private AntiphishingMessageScanContext CreateMessageScanContext(IAntispamTransportMessage message, AntiphishingScanResult scanResult, Guid storeObjectId, TimeSpan scanningTime)
        {
            // The store object is opened by the task's content id only when the context asks for
            // the content.
            return new AntiphishingMessageScanContext(message, scanResult, () => _objectStore.OpenObject(storeObjectId), scanningTime);
        }

        private AntiphishingKsnSettings CreateAntiphishingKsnSettings()
        {
            // Both flags are read from configuration on every scan, so a change applies to the
            // next message.
            return new AntiphishingKsnSettings(
                _antispamConfigurationProvider.ShouldUseCloud(),
                _antispamConfigurationProvider.AreExternalServicesAllowed());   
        }

        private WmufKsnSettings CreateWmufKsnSettings()
        {
            // CloudTimeout is in seconds; for example, 5 gives a 5-second WMUF cloud timeout. The
            // cloud flag is the same ShouldUseCloud value used for antiphishing.
            return new WmufKsnSettings(_antispamConfigurationProvider.ShouldUseCloud(),
                TimeSpan.FromSeconds(_antispamConfigurationProvider.AdvancedSettings.CloudTimeout));
        }

        /// <summary>
        /// Only the MIME-part phishing verdict is validated; the subject result is not checked.
        /// </summary>
        private static void CheckMailCheckingResultInvariant(MailCheckingResult mailCheckingResult)
        {
            CheckMimePartCheckingResultInvariant(mailCheckingResult.MimePartsCheckingResult.PhishingCheckingResult);
        }

        private static void CheckMimePartCheckingResultInvariant(MimePartsPhishingCheckingResult checkingResult)
        {
            // Database and Ksn verdicts require at least one detected URL, and Clean requires
            // none. Heuristic and Error are not checked. Any other enum value throws
            // InvalidEnumValueException.
            switch (checkingResult.Verdict)
            {
                case AntiphishingScanVerdict.Heuristic:
                case AntiphishingScanVerdict.Error:
                    break;
                case AntiphishingScanVerdict.Database:
                case AntiphishingScanVerdict.Ksn:
                    Enterprise.Common.Guard.CheckInvariant(checkingResult.DetectedUrls.Any(), string.Format("If antiphishing verdict equal {0} than result should contain one or more detected urls", checkingResult.Verdict));
                    break;
                case AntiphishingScanVerdict.Clean:
                    Enterprise.Common.Guard.CheckInvariant(!checkingResult.DetectedUrls.Any(), "If antiphishing verdict is clean than result cannon contain any detected urls");
                    break;
                default:
                    throw new InvalidEnumValueException(checkingResult.Verdict);
            }
        }
    }
}

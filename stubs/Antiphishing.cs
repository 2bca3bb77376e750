using System;
using System.Collections.Generic;
using System.IO;

namespace Enterprise.Antiphishing.Interfaces
{
    // used by: Antiphishing/AntiphishingMailCheckerStatusProvider.cs, Antiphishing/AntiphishingProcessor.cs
    public interface IAntiphishingMailChecker
    {
        Enterprise.Scanning.Antiphishing.MailCheckingResult CheckMail(Enterprise.Scanning.Antiphishing.AntiphishingCheckMailParametersWithExternalExtractedMimeParts parameters);
    }
    // used by: Antiphishing/AntiphishingKsnTimeoutApplier.cs
    public interface IAntiphishingMailCheckerFacade
    {
        void SetKsnTimeout(TimeSpan timeout);
    }
    // used by: Antiphishing/AntiphishingProcessor.cs
    public interface IMimeParser
    {
        MimeParsingResult ParseMime(Guid contentId, Guid secondId);
    }
    // used by: (other missing types only)
    public sealed class MimeParsingResult
    {
        public string[] ExtractedUrls;
    }
}
namespace Enterprise.Scanning.Antiphishing
{
    // used by: Antiphishing/AntiphishingMailCheckerStatusProvider.cs, Antiphishing/AntiphishingProcessor.cs, Antiphishing/AntiphishingScanResult.cs
    public enum AntiphishingScanningType { AntiphishingAndWmufAtOnce, WmufChecker, DesktopAntiphishing }
    // used by: Antiphishing/AntiphishingMailCheckerStatusProvider.cs, Antiphishing/AntiphishingProcessor.cs
    public enum AntiphishingScanVerdict { Clean, Database, Ksn, Heuristic, Error }
    // used by: Antiphishing/AntiphishingMailCheckerStatusProvider.cs, Antiphishing/AntiphishingProcessor.cs, AntispamProcessor.cs, AntispamProcessorTask.cs
    public enum HeuristicMailScannerMode { EnabledWithMechanismForRuManualEnabled, Full, LightweightScanning, FullEmailValidationDisabled }
    // used by: AntispamProcessor.cs
    public static class HeuristicMailScannerModeHelper
    {
        public static HeuristicMailScannerMode GetHeuristicMailScannerMode(string[] newHeaders) { throw null; }
    }
    // used by: Antiphishing/AntiphishingMailCheckerStatusProvider.cs, Antiphishing/AntiphishingProcessor.cs
    public sealed class AntiphishingKsnSettings
    {
        public AntiphishingKsnSettings(bool useCloud, bool areExternalServicesAllowed) { }
    }
    // used by: Antiphishing/AntiphishingMailCheckerStatusProvider.cs, Antiphishing/AntiphishingProcessor.cs
    public sealed class WmufKsnSettings
    {
        public WmufKsnSettings(bool useCloud, TimeSpan timeout) { }
    }
    // used by: Antiphishing/AntiphishingMailCheckerStatusProvider.cs, Antiphishing/AntiphishingProcessor.cs
    public sealed class AntiphishingCheckMailParameters
    {
        public AntiphishingCheckMailParameters(string subject, string[] urls, string clientAddress, AntiphishingKsnSettings antiphishingKsnSettings, WmufKsnSettings wmufKsnSettings, AntiphishingScanningType scanningType, HeuristicMailScannerMode heuristicMailScannerMode, bool useWmufChecker) { }
    }
    // used by: Antiphishing/AntiphishingMailCheckerStatusProvider.cs, Antiphishing/AntiphishingProcessor.cs
    public sealed class AntiphishingCheckMailParametersWithExternalExtractedMimeParts
    {
        public AntiphishingCheckMailParametersWithExternalExtractedMimeParts(Guid[] mailBodyIds, Enterprise.Common.Mailing.AntispamMessageAttachment[] attachments, AntiphishingCheckMailParameters parameters) { }
    }
    // used by: Antiphishing/AntiphishingProcessor.cs
    public sealed class CheckedUrl { }
    // used by: Antiphishing/AntiphishingProcessor.cs
    public sealed class MimePartsPhishingCheckingResult
    {
        public static MimePartsPhishingCheckingResult Error;
        public AntiphishingScanVerdict Verdict;
        public IEnumerable<CheckedUrl> DetectedUrls;
        public bool HasSilentDetect;
    }
    // used by: Antiphishing/AntiphishingProcessor.cs
    public sealed class CumulativeMimePartsCheckingResult
    {
        public CumulativeMimePartsCheckingResult(MimePartsPhishingCheckingResult phishingCheckingResult, IEnumerable<CheckedUrl> checkedUrls) { }
        public MimePartsPhishingCheckingResult PhishingCheckingResult;
    }
    // used by: Antiphishing/AntiphishingProcessor.cs
    public sealed class CumulativeSubjectCheckingResult
    {
        public static CumulativeSubjectCheckingResult Clean;
    }
    // used by: Antiphishing/AntiphishingMessageScanContext.cs, Antiphishing/AntiphishingProcessor.cs, Antiphishing/AntiphishingScanResult.cs, OnScanActions/AntiphishingMessageProcessedEventLogNotifier.cs
    public sealed class MailCheckingResult
    {
        public MailCheckingResult(CumulativeMimePartsCheckingResult mimePartsCheckingResult, CumulativeSubjectCheckingResult subjectCheckingResult) { }
        public CumulativeMimePartsCheckingResult MimePartsCheckingResult;
        public bool IsPhishingDetected() { throw null; }
        public bool IsMailCheckingFailure() { throw null; }
        public bool IsDetectedByKsn() { throw null; }
        public bool HasWmufOrAntiphishingVerdict(AntiphishingScanVerdict verdict) { throw null; }
        public Enterprise.Common.Kashell.KashellResult GetKashellResult() { throw null; }
        public string GetDetectionMethod() { throw null; }
    }
}

using System;
using System.Collections.Generic;
using System.IO;

namespace Enterprise.Scanning.Antispam
{
    // used by: AntispamCompilationArtifactsCheckingBasesSmokeTester.cs
    public interface IAntispamCompilationArtifactsPresenceChecker
    {
        bool IsDbFsPresent { get; }
    }
    // used by: AntispamCompilationArtifactsCheckingBasesSmokeTester.cs
    public sealed class AntispamCompilationArtifactsNotExistsException : Exception { }
    // used by: AntispamConfigurationProvider.cs
    public interface IAntispamDnsBlacklistSettings
    {
        bool Enabled { get; }
    }
    // used by: AntispamConfigurationProvider.cs
    public interface IAntispamSpamUrlRealtimeBlocklistSettings
    {
        bool Enabled { get; }
    }
    // used by: AntispamProcessor.cs
    public interface IAntispamScanner
    {
        AntispamScanResult Scan(Guid storeObjectId, Exchange.Scanning.Antispam.Interfaces.Envelope envelope, AntispamScanSettings settings, string subject);
    }
    // used by: AntispamProcessor.cs
    public sealed class AntispamScanSettings
    {
        public static AntispamScanSettings CreateWithoutMimePartExtractingSettings(Exchange.Scanning.Antispam.Interfaces.KasConfiguration configuration, Exchange.Scanning.Antispam.Interfaces.FilterOption[] filterOptions, TimeSpan timeout, bool usePhishingChecker) { throw null; }
    }
    // used by: AntispamMessageScanContext.cs, AntispamProcessor.cs, AntispamTransportScanningLogger.cs, ComponentLoggerExtensions.cs, OnScanActions/AntispamMessageProcessedEventLogNotifier.cs, OnScanActions/MessageHeadersWriter.cs
    public sealed class AntispamScanResult
    {
        public static AntispamScanResult Error;
        public static AntispamScanResult MessageSizeExceeded;
        public static AntispamScanResult GetBlacklisted(string blacklistedAddress) { throw null; }
        public static AntispamScanResult GetCleanResultWithCopiedImportantFields(AntispamScanResult scanResult) { throw null; }
        public AntispamEngineResult EngineResult;
        public AntispamDataBaseInfo DataBaseInfo;
        public string BinariesVersion;
        public bool IsScanTimedOut;
        public bool UrlsExtractionWasRequested;
    }
    // used by: (other missing types only)
    public sealed class AntispamEngineResult
    {
        public Exchange.Scanning.Antispam.Interfaces.JalsanorStatus Status;
        public uint Rate;
        public string Method;
        public bool IsQuarantineSuggested;
        public string[] ExtractedUrls;
        public string[] NewHeaders;
    }
    // used by: (other missing types only)
    public sealed class AntispamDataBaseInfo
    {
        public DateTime GmtDateTime;
    }
}
namespace Exchange.Scanning.Antispam.Interfaces
{
    // used by: AntispamMessageScanContext.cs, AntispamPerformanceCounterSet.cs, AntispamProcessor.cs
    public enum JalsanorStatus { SstNotDetected, KassSpam, KassProbableSpam, KassFormal, KassBlacklisted, KassMassMail, KassTrusted, KassCheckingIsNotComplete, SstError, JALSANOR_STATUS_BAD_FORMAT, JALSANOR_STATUS_SUSPICIOUS, JALSANOR_STATUS_PHISHING }
    // used by: AntispamConfigurationProvider.cs, AntispamProcessor.cs
    public sealed class FilterOption
    {
        public string Name { get; set; }
        public int Value { get; set; }
    }
    // used by: AntispamProcessor.cs, ComponentLoggerExtensions.cs
    public sealed class Envelope
    {
        public Envelope(string clientAddress, string clientHostName, string heloDomain, string from, string[] recipients) { }
    }
    // used by: AntispamConfigurationProvider.cs
    public sealed class KasConfiguration
    {
        public bool ParsePlainText { get; set; }
        public bool ParseHtml { get; set; }
        public bool ParseMsoffice { get; set; }
        public bool ParsePdf { get; set; }
        public bool ParseRtf { get; set; }
        public bool UseProfiles { get; set; }
        public bool UseMassMail { get; set; }
        public bool UseGsg { get; set; }
        public bool UseContentFiltration { get; set; }
        public bool UseDns { get; set; }
        public bool UseSpf { get; set; }
        public bool UseDnsBlacklistDefault { get; set; }
        public bool UseSpamUrlRealtimeBlocklistsDefault { get; set; }
        public bool UseDnsBlacklist { get; set; }
        public bool UseSpamUrlRealtimeBlocklists { get; set; }
        public bool UseCloud { get; set; }
        public bool UseMoebius { get; set; }
        public uint ReceivedHeadersLimit { get; set; }
        public uint AppId { get; set; }
        public uint AppVersionMajor { get; set; }
        public uint AppVersionMinor { get; set; }
        public uint AppVersionBuild { get; set; }
        public uint CloudTimeout { get; set; }
        public uint DnsTimeout { get; set; }
        public uint UrgentDetectionSystemTimeout { get; set; }
    }
}

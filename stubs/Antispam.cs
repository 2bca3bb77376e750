// Replacement for the product's antispam engine interfaces: only the members this component calls, and a plain stand-in for the antispam engine.
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Enterprise.Antiphishing.Interfaces;
using Enterprise.ObjectStore;
using Exchange.Scanning.Antispam.Interfaces;

namespace Enterprise.Scanning.Antispam
{
    public interface IAntispamCompilationArtifactsPresenceChecker
    {
        bool IsDbFsPresent { get; }
    }

    public sealed class AntispamCompilationArtifactsNotExistsException : Exception
    {
        public AntispamCompilationArtifactsNotExistsException()
            : base("The compiled antispam bases (db.fs) are missing.")
        {
        }
    }

    public interface IAntispamDnsBlacklistSettings
    {
        bool Enabled { get; }
    }

    public interface IAntispamSpamUrlRealtimeBlocklistSettings
    {
        bool Enabled { get; }
    }

    public interface IAntispamScanner
    {
        AntispamScanResult Scan(Guid storeObjectId, Envelope envelope, AntispamScanSettings settings, string subject);
    }

    public sealed class AntispamScanSettings
    {
        private AntispamScanSettings(KasConfiguration configuration, FilterOption[] filterOptions, TimeSpan timeout, bool usePhishingChecker)
        {
            Configuration = configuration;
            FilterOptions = filterOptions;
            Timeout = timeout;
            UsePhishingChecker = usePhishingChecker;
        }

        public KasConfiguration Configuration { get; }
        public FilterOption[] FilterOptions { get; }
        public TimeSpan Timeout { get; }
        public bool UsePhishingChecker { get; }

        public static AntispamScanSettings CreateWithoutMimePartExtractingSettings(KasConfiguration configuration, FilterOption[] filterOptions, TimeSpan timeout, bool usePhishingChecker)
        {
            return new AntispamScanSettings(configuration, filterOptions, timeout, usePhishingChecker);
        }
    }

    public sealed class AntispamScanResult
    {
        public static AntispamScanResult Error => Create(JalsanorStatus.SstError, 0, string.Empty);
        public static AntispamScanResult MessageSizeExceeded => Create(JalsanorStatus.KassCheckingIsNotComplete, 0, "SizeLimit");

        public AntispamEngineResult EngineResult;
        public AntispamDataBaseInfo DataBaseInfo;
        public string BinariesVersion;
        public bool IsScanTimedOut;
        public bool UrlsExtractionWasRequested;

        public static AntispamScanResult GetBlacklisted(string blacklistedAddress)
        {
            return Create(JalsanorStatus.KassBlacklisted, 100, "Blacklist", "Blacklisted sender: " + blacklistedAddress);
        }

        public static AntispamScanResult GetCleanResultWithCopiedImportantFields(AntispamScanResult scanResult)
        {
            var result = Create(JalsanorStatus.SstNotDetected, 0, string.Empty);
            result.DataBaseInfo = scanResult.DataBaseInfo;
            result.BinariesVersion = scanResult.BinariesVersion;
            result.IsScanTimedOut = scanResult.IsScanTimedOut;
            result.UrlsExtractionWasRequested = scanResult.UrlsExtractionWasRequested;
            result.EngineResult.ExtractedUrls = scanResult.EngineResult.ExtractedUrls;
            return result;
        }

        public override string ToString()
        {
            return $"{EngineResult}, timed out: {(IsScanTimedOut ? "yes" : "no")}";
        }

        private static AntispamScanResult Create(JalsanorStatus status, uint rate, string method, params string[] newHeaders)
        {
            return new AntispamScanResult
            {
                EngineResult = new AntispamEngineResult
                {
                    Status = status,
                    Rate = rate,
                    Method = method,
                    ExtractedUrls = Array.Empty<string>(),
                    NewHeaders = newHeaders,
                },
                DataBaseInfo = new AntispamDataBaseInfo(),
                BinariesVersion = string.Empty,
            };
        }
    }

    public sealed class AntispamEngineResult
    {
        public JalsanorStatus Status;
        public uint Rate;
        public string Method;
        public bool IsQuarantineSuggested;
        public string[] ExtractedUrls;
        public string[] NewHeaders;

        public override string ToString()
        {
            return $"{Status} (rate {Rate}, method {Method})";
        }
    }

    public sealed class AntispamDataBaseInfo
    {
        public DateTime GmtDateTime;
    }

    /// <summary>
    /// Plain stand-in for the antispam engine. It matches the raw message text and the subject
    /// against &lt;bases&gt;/antispam-rules.txt, read on every scan; the first rule whose text
    /// occurs (ordinal) wins. The first line of the file gives the bases' issue date.
    /// </summary>
    public sealed class StandInAntispamScanner : IAntispamScanner
    {
        private const string IssueDatePrefix = "# issued:";

        private readonly IObjectStore _objectStore;
        private readonly string _rulesPath;

        public StandInAntispamScanner(IObjectStore objectStore, string basesFolder)
        {
            _objectStore = objectStore;
            _rulesPath = Path.Combine(basesFolder, "antispam-rules.txt");
        }

        public AntispamScanResult Scan(Guid storeObjectId, Envelope envelope, AntispamScanSettings settings, string subject)
        {
            var stopwatch = Stopwatch.StartNew();
            byte[] content;
            using (var storeObject = _objectStore.OpenObject(storeObjectId))
            using (var buffer = new MemoryStream())
            {
                storeObject.Stream.CopyTo(buffer);
                content = buffer.ToArray();
            }

            var text = Encoding.UTF8.GetString(content);
            var lines = File.ReadAllLines(_rulesPath);
            if (lines.Length == 0 || !lines[0].StartsWith(IssueDatePrefix, StringComparison.Ordinal))
            {
                throw new InvalidDataException($"{_rulesPath}: the first line must be '{IssueDatePrefix} <UTC date>'.");
            }

            var issueDate = DateTime.Parse(lines[0].Substring(IssueDatePrefix.Length), CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
            var match = lines
                .Where(line => line.Trim().Length > 0 && !line.StartsWith("#", StringComparison.Ordinal))
                .Select(ParseRule)
                .ToArray()
                .FirstOrDefault(rule => text.Contains(rule.Text, StringComparison.Ordinal) || (subject ?? string.Empty).Contains(rule.Text, StringComparison.Ordinal));
            var engineResult = match.Result ?? new AntispamEngineResult { Status = JalsanorStatus.SstNotDetected, Method = "Content", NewHeaders = Array.Empty<string>() };
            engineResult.ExtractedUrls = settings.UsePhishingChecker ? MessageUrls.Find(new MemoryStream(content)) : Array.Empty<string>();
            stopwatch.Stop();

            return new AntispamScanResult
            {
                EngineResult = engineResult,
                DataBaseInfo = new AntispamDataBaseInfo { GmtDateTime = issueDate },
                BinariesVersion = "Stand-in engine " + typeof(StandInAntispamScanner).Assembly.GetName().Version,
                IsScanTimedOut = stopwatch.Elapsed > settings.Timeout,
                UrlsExtractionWasRequested = settings.UsePhishingChecker,
            };
        }

        private (string Text, AntispamEngineResult Result) ParseRule(string line)
        {
            var fields = line.Split('\t');
            if (fields.Length != 5 || fields[0].Length == 0)
            {
                throw new InvalidDataException($"{_rulesPath}: '{line}' is not text, status, rate, method and quarantine flag separated by tabs.");
            }

            return (fields[0], new AntispamEngineResult
            {
                Status = Enum.Parse<JalsanorStatus>(fields[1]),
                Rate = uint.Parse(fields[2], CultureInfo.InvariantCulture),
                Method = fields[3],
                IsQuarantineSuggested = bool.Parse(fields[4]),
                NewHeaders = new[] { "Rule: " + fields[3] },
            });
        }
    }
}

namespace Exchange.Scanning.Antispam.Interfaces
{
    public enum JalsanorStatus { SstNotDetected, KassSpam, KassProbableSpam, KassFormal, KassBlacklisted, KassMassMail, KassTrusted, KassCheckingIsNotComplete, SstError, JALSANOR_STATUS_BAD_FORMAT, JALSANOR_STATUS_SUSPICIOUS, JALSANOR_STATUS_PHISHING }

    public sealed class FilterOption
    {
        public string Name { get; set; }
        public int Value { get; set; }
        public override string ToString() => $"{Name}={Value}";
    }

    public sealed class Envelope
    {
        public Envelope(string clientAddress, string clientHostName, string heloDomain, string from, string[] recipients)
        {
            ClientAddress = clientAddress;
            ClientHostName = clientHostName;
            HeloDomain = heloDomain;
            From = from;
            Recipients = recipients ?? Array.Empty<string>();
        }

        public string ClientAddress { get; }
        public string ClientHostName { get; }
        public string HeloDomain { get; }
        public string From { get; }
        public string[] Recipients { get; }

        public override string ToString()
        {
            return $"client={ClientAddress}; host={ClientHostName}; helo={HeloDomain}; from={From}; to={string.Join(", ", Recipients)}";
        }
    }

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

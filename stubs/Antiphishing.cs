// Replacement for the product's antiphishing engine interfaces: only the members this component calls, a MIME parser on MimeKit and a plain stand-in for the antiphishing checker.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Enterprise.Common.Kashell;
using Enterprise.Common.Mailing;
using Enterprise.ObjectStore;
using Enterprise.Scanning.Antiphishing;
using MimeKit;

namespace Enterprise.Antiphishing.Interfaces
{
    public interface IAntiphishingMailChecker
    {
        MailCheckingResult CheckMail(AntiphishingCheckMailParametersWithExternalExtractedMimeParts parameters);
    }

    public interface IAntiphishingMailCheckerFacade
    {
        void SetKsnTimeout(TimeSpan timeout);
    }

    public interface IMimeParser
    {
        MimeParsingResult ParseMime(Guid contentId, Guid secondId);
    }

    public sealed class MimeParsingResult
    {
        public string[] ExtractedUrls;
    }

    /// <summary>
    /// Replacement for the product's MIME parser, on MimeKit. It returns the URLs that
    /// <see cref="MessageUrls"/> finds in the stored message.
    /// </summary>
    public sealed class MimeKitMimeParser : IMimeParser
    {
        private readonly IObjectStore _objectStore;

        public MimeKitMimeParser(IObjectStore objectStore)
        {
            _objectStore = objectStore;
        }

        public MimeParsingResult ParseMime(Guid contentId, Guid secondId)
        {
            using (var storeObject = _objectStore.OpenObject(contentId))
            {
                return new MimeParsingResult { ExtractedUrls = MessageUrls.Find(storeObject.Stream) };
            }
        }
    }

    /// <summary>
    /// Finds the distinct URLs of a message in order of first appearance: http/https URLs in
    /// text/plain parts; href values and http/https URLs in the text of text/html parts.
    /// </summary>
    internal static class MessageUrls
    {
        private static readonly Regex _plainUrl = new Regex(@"https?://[^\s""'<>]+", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private static readonly Regex _htmlUrl = new Regex(@"\bhref\s*=\s*(?:""(?<href>[^""]*)""|'(?<href>[^']*)'|(?<href>[^\s>]+))|https?://[^\s""'<>]+", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        public static string[] Find(Stream stream)
        {
            using (var message = MimeMessage.Load(stream))
            {
                return Find(message);
            }
        }

        public static string[] Find(MimeMessage message)
        {
            var urls = new List<string>();
            foreach (var part in message.BodyParts.OfType<TextPart>())
            {
                if (part.IsHtml)
                {
                    urls.AddRange(_htmlUrl.Matches(part.Text).Select(m => CleanUp(WebUtility.HtmlDecode(m.Groups["href"].Success ? m.Groups["href"].Value : m.Value))));
                }
                else if (part.IsPlain)
                {
                    urls.AddRange(_plainUrl.Matches(part.Text).Select(m => CleanUp(m.Value)));
                }
            }

            return urls.Where(url => url.Length > 0 && !url.StartsWith("#", StringComparison.Ordinal)).Distinct(StringComparer.Ordinal).ToArray();
        }

        private static string CleanUp(string url)
        {
            return url.Trim().TrimEnd('.', ',', ';', ':', '!', '?', ')', ']');
        }
    }

    /// <summary>
    /// Plain stand-in for the antiphishing checker. It detects each URL that contains an entry
    /// of &lt;bases&gt;/phishing-urls.txt (any letter case); the list is the only source and is
    /// read on every check, so a bases update applies at once. Mail bodies are not read.
    /// </summary>
    public sealed class StandInAntiphishingMailChecker : IAntiphishingMailChecker, IAntiphishingMailCheckerFacade
    {
        private readonly string _listPath;

        public StandInAntiphishingMailChecker(string basesFolder)
        {
            _listPath = Path.Combine(basesFolder, "phishing-urls.txt");
        }

        public TimeSpan KsnTimeout { get; private set; }

        public void SetKsnTimeout(TimeSpan timeout)
        {
            KsnTimeout = timeout;
        }

        public MailCheckingResult CheckMail(AntiphishingCheckMailParametersWithExternalExtractedMimeParts parameters)
        {
            var entries = File.ReadAllLines(_listPath)
                .Select(line => line.Trim())
                .Where(line => line.Length > 0 && !line.StartsWith("#", StringComparison.Ordinal))
                .ToArray();
            var checkedUrls = (parameters.Parameters.Urls ?? Array.Empty<string>()).Where(url => url != null).Select(url => new CheckedUrl(url)).ToArray();
            var detectedUrls = checkedUrls
                .Where(url => entries.Any(entry => url.Url.Contains(entry, StringComparison.OrdinalIgnoreCase)))
                .ToArray();
            var verdict = detectedUrls.Length > 0 ? AntiphishingScanVerdict.Database : AntiphishingScanVerdict.Clean;
            return new MailCheckingResult(
                new CumulativeMimePartsCheckingResult(new MimePartsPhishingCheckingResult(verdict, detectedUrls), checkedUrls),
                CumulativeSubjectCheckingResult.Clean);
        }
    }
}

namespace Enterprise.Scanning.Antiphishing
{
    public enum AntiphishingScanningType { AntiphishingAndWmufAtOnce, WmufChecker, DesktopAntiphishing }

    public enum AntiphishingScanVerdict { Clean, Database, Ksn, Heuristic, Error }

    public enum HeuristicMailScannerMode { EnabledWithMechanismForRuManualEnabled, Full, LightweightScanning, FullEmailValidationDisabled }

    public static class HeuristicMailScannerModeHelper
    {
        private const string ModeHeaderPrefix = "HeuristicMode:";

        /// <summary>
        /// The engine reports the mode in a "HeuristicMode: &lt;name&gt;" line; the last such line
        /// wins. No line, or an unknown name, gives the default mode.
        /// </summary>
        public static HeuristicMailScannerMode GetHeuristicMailScannerMode(string[] newHeaders)
        {
            var mode = HeuristicMailScannerMode.EnabledWithMechanismForRuManualEnabled;
            foreach (var header in newHeaders ?? Array.Empty<string>())
            {
                if (header != null && header.StartsWith(ModeHeaderPrefix, StringComparison.OrdinalIgnoreCase))
                {
                    var name = header.Substring(ModeHeaderPrefix.Length).Trim();
                    mode = Enum.GetValues<HeuristicMailScannerMode>()
                        .Where(value => string.Equals(value.ToString(), name, StringComparison.OrdinalIgnoreCase))
                        .DefaultIfEmpty(HeuristicMailScannerMode.EnabledWithMechanismForRuManualEnabled)
                        .First();
                }
            }

            return mode;
        }
    }

    public sealed class AntiphishingKsnSettings
    {
        public AntiphishingKsnSettings(bool useCloud, bool areExternalServicesAllowed)
        {
            UseCloud = useCloud;
            AreExternalServicesAllowed = areExternalServicesAllowed;
        }

        public bool UseCloud { get; }
        public bool AreExternalServicesAllowed { get; }
    }

    public sealed class WmufKsnSettings
    {
        public WmufKsnSettings(bool useCloud, TimeSpan timeout)
        {
            UseCloud = useCloud;
            Timeout = timeout;
        }

        public bool UseCloud { get; }
        public TimeSpan Timeout { get; }
    }

    public sealed class AntiphishingCheckMailParameters
    {
        public AntiphishingCheckMailParameters(string subject, string[] urls, string clientAddress, AntiphishingKsnSettings antiphishingKsnSettings, WmufKsnSettings wmufKsnSettings, AntiphishingScanningType scanningType, HeuristicMailScannerMode heuristicMailScannerMode, bool useWmufChecker)
        {
            Subject = subject;
            Urls = urls;
            ClientAddress = clientAddress;
            AntiphishingKsnSettings = antiphishingKsnSettings;
            WmufKsnSettings = wmufKsnSettings;
            ScanningType = scanningType;
            HeuristicMailScannerMode = heuristicMailScannerMode;
            UseWmufChecker = useWmufChecker;
        }

        public string Subject { get; }
        public string[] Urls { get; }
        public string ClientAddress { get; }
        public AntiphishingKsnSettings AntiphishingKsnSettings { get; }
        public WmufKsnSettings WmufKsnSettings { get; }
        public AntiphishingScanningType ScanningType { get; }
        public HeuristicMailScannerMode HeuristicMailScannerMode { get; }
        public bool UseWmufChecker { get; }
    }

    public sealed class AntiphishingCheckMailParametersWithExternalExtractedMimeParts
    {
        public AntiphishingCheckMailParametersWithExternalExtractedMimeParts(Guid[] mailBodyIds, AntispamMessageAttachment[] attachments, AntiphishingCheckMailParameters parameters)
        {
            MailBodyIds = mailBodyIds;
            Attachments = attachments;
            Parameters = parameters;
        }

        public Guid[] MailBodyIds { get; }
        public AntispamMessageAttachment[] Attachments { get; }
        public AntiphishingCheckMailParameters Parameters { get; }
    }

    public sealed class CheckedUrl
    {
        public CheckedUrl(string url)
        {
            Url = url;
        }

        public string Url { get; }

        public override string ToString() => Url;
    }

    public sealed class MimePartsPhishingCheckingResult
    {
        public MimePartsPhishingCheckingResult(AntiphishingScanVerdict verdict, IEnumerable<CheckedUrl> detectedUrls)
        {
            Verdict = verdict;
            DetectedUrls = detectedUrls?.ToArray() ?? Array.Empty<CheckedUrl>();
        }

        public static MimePartsPhishingCheckingResult Error => new MimePartsPhishingCheckingResult(AntiphishingScanVerdict.Error, Array.Empty<CheckedUrl>());

        public AntiphishingScanVerdict Verdict { get; }
        public IEnumerable<CheckedUrl> DetectedUrls { get; }

        /// <summary>The stand-in has no silent (monitoring-only) records, so this stays false.</summary>
        public bool HasSilentDetect { get; }
    }

    public sealed class CumulativeMimePartsCheckingResult
    {
        public CumulativeMimePartsCheckingResult(MimePartsPhishingCheckingResult phishingCheckingResult, IEnumerable<CheckedUrl> checkedUrls)
        {
            PhishingCheckingResult = phishingCheckingResult;
            CheckedUrls = checkedUrls?.ToArray() ?? Array.Empty<CheckedUrl>();
        }

        public MimePartsPhishingCheckingResult PhishingCheckingResult { get; }
        public IEnumerable<CheckedUrl> CheckedUrls { get; }
    }

    public sealed class CumulativeSubjectCheckingResult
    {
        public static CumulativeSubjectCheckingResult Clean { get; } = new CumulativeSubjectCheckingResult();
    }

    public sealed class MailCheckingResult
    {
        public MailCheckingResult(CumulativeMimePartsCheckingResult mimePartsCheckingResult, CumulativeSubjectCheckingResult subjectCheckingResult)
        {
            MimePartsCheckingResult = mimePartsCheckingResult;
        }

        public CumulativeMimePartsCheckingResult MimePartsCheckingResult { get; }

        private AntiphishingScanVerdict Verdict => MimePartsCheckingResult.PhishingCheckingResult.Verdict;

        public bool IsPhishingDetected()
        {
            return Verdict == AntiphishingScanVerdict.Database || Verdict == AntiphishingScanVerdict.Ksn || Verdict == AntiphishingScanVerdict.Heuristic;
        }

        public bool IsMailCheckingFailure() => Verdict == AntiphishingScanVerdict.Error;
        public bool IsDetectedByKsn() => Verdict == AntiphishingScanVerdict.Ksn;
        public bool HasWmufOrAntiphishingVerdict(AntiphishingScanVerdict verdict) => Verdict == verdict;

        public KashellResult GetKashellResult()
        {
            if (IsMailCheckingFailure())
            {
                return KashellResult.Error;
            }

            return IsPhishingDetected() ? KashellResult.IsTagged : KashellResult.Clean;
        }

        public string GetDetectionMethod() => IsPhishingDetected() ? Verdict.ToString() : string.Empty;

        public override string ToString()
        {
            if (!IsPhishingDetected())
            {
                return Verdict.ToString();
            }

            return $"Phishing ({Verdict}): {string.Join(", ", MimePartsCheckingResult.PhishingCheckingResult.DetectedUrls)}";
        }
    }
}

// Replacement for the product's localization library: only the members this component calls. The
// strings come from the plain strings file that ships with the component (src/Strings.txt).
using System;
using System.Collections.Generic;
using System.IO;

namespace Enterprise.Common.Localizing
{
    public interface IResourceProvider
    {
        string GetString(string name);
    }

    /// <summary>
    /// Reads "Name=Value" lines; blank lines and lines starting with '#' are skipped. A name that
    /// the file lacks throws, so a missing string shows at once.
    /// </summary>
    public sealed class ResourceProvider : IResourceProvider
    {
        private readonly Dictionary<string, string> _strings = new Dictionary<string, string>();

        public ResourceProvider(string stringsFile)
        {
            foreach (var line in File.ReadAllLines(stringsFile))
            {
                var separator = line.IndexOf('=');
                if (line.Length == 0 || line[0] == '#' || separator < 0)
                {
                    continue;
                }

                _strings[line.Substring(0, separator).Trim()] = line.Substring(separator + 1).Trim();
            }
        }

        public string GetString(string name) =>
            _strings.TryGetValue(name, out var value) ? value : throw new KeyNotFoundException("No resource string named " + name);
    }

    public interface IEnumValueLocalizer<TEnum>
    {
        string GetLocalizedString(TEnum enumerationValue);
    }

    public static class EnterpriseResourcesStringsResourceProviderHelper
    {
        public static string GetString_Common_ProductName(this IResourceProvider resourceProvider) =>
            resourceProvider.GetString("Common_ProductName");
    }

    public static class ResourcesStringsResourceProviderHelper
    {
        public static string GetString_Antispam_NewHeaderName_MassMail_Whitelisted(this IResourceProvider resourceProvider) =>
            resourceProvider.GetString("Antispam_NewHeaderName_MassMail_Whitelisted");

        public static string GetString_Antispam_Spam(this IResourceProvider resourceProvider) =>
            resourceProvider.GetString("Antispam_Spam");

        public static string GetString_Antispam_ProbableSpam(this IResourceProvider resourceProvider) =>
            resourceProvider.GetString("Antispam_ProbableSpam");

        public static string GetString_Antispam_Blacklisted(this IResourceProvider resourceProvider) =>
            resourceProvider.GetString("Antispam_Blacklisted");

        public static string GetString_Antispam_Formal(this IResourceProvider resourceProvider) =>
            resourceProvider.GetString("Antispam_Formal");

        public static string GetString_Statistics_Clean(this IResourceProvider resourceProvider) =>
            resourceProvider.GetString("Statistics_Clean");

        public static string GetString_Statistics_Phishing(this IResourceProvider resourceProvider) =>
            resourceProvider.GetString("Statistics_Phishing");

        public static string GetString_Statistics_MassMail(this IResourceProvider resourceProvider) =>
            resourceProvider.GetString("Statistics_MassMail");

        public static string GetString_PerformanceCounters_AntispamVerdictDescriptionTemplate(this IResourceProvider resourceProvider) =>
            resourceProvider.GetString("PerformanceCounters_AntispamVerdictDescriptionTemplate");

        public static string GetString_PerformanceCounters_TotalScannedByAntispamDescription(this IResourceProvider resourceProvider) =>
            resourceProvider.GetString("PerformanceCounters_TotalScannedByAntispamDescription");

        public static string GetString_PerformanceCounters_ScansPerSecondByAntispamDescription(this IResourceProvider resourceProvider) =>
            resourceProvider.GetString("PerformanceCounters_ScansPerSecondByAntispamDescription");

        public static string GetString_PerformanceCounters_TimedOutScansByAntispamDescription(this IResourceProvider resourceProvider) =>
            resourceProvider.GetString("PerformanceCounters_TimedOutScansByAntispamDescription");

        public static string GetString_PerformanceCounters_AverageScanningTimeByAntispamDescription(this IResourceProvider resourceProvider) =>
            resourceProvider.GetString("PerformanceCounters_AverageScanningTimeByAntispamDescription");

        public static string GetString_PerformanceCounters_ActiveScanningThreadsByAntispamDescription(this IResourceProvider resourceProvider) =>
            resourceProvider.GetString("PerformanceCounters_ActiveScanningThreadsByAntispamDescription");

        public static string GetString_PerformanceCounters_BlacklistedScansByAntispam(this IResourceProvider resourceProvider) =>
            resourceProvider.GetString("PerformanceCounters_BlacklistedScansByAntispam");

        public static string GetString_PerformanceCounters_CheckingIsNotColmpleteScansByAntispam(this IResourceProvider resourceProvider) =>
            resourceProvider.GetString("PerformanceCounters_CheckingIsNotColmpleteScansByAntispam");

        public static string GetString_PerformanceCounters_ErrorScansByAntispam(this IResourceProvider resourceProvider) =>
            resourceProvider.GetString("PerformanceCounters_ErrorScansByAntispam");

        public static string GetString_PerformanceCounters_FormalScansByAntispam(this IResourceProvider resourceProvider) =>
            resourceProvider.GetString("PerformanceCounters_FormalScansByAntispam");

        public static string GetString_PerformanceCounters_MassMailScansByAntispam(this IResourceProvider resourceProvider) =>
            resourceProvider.GetString("PerformanceCounters_MassMailScansByAntispam");

        public static string GetString_PerformanceCounters_NotDetectedScansByAntispam(this IResourceProvider resourceProvider) =>
            resourceProvider.GetString("PerformanceCounters_NotDetectedScansByAntispam");

        public static string GetString_PerformanceCounters_ProbableSpamScansByAntispam(this IResourceProvider resourceProvider) =>
            resourceProvider.GetString("PerformanceCounters_ProbableSpamScansByAntispam");

        public static string GetString_PerformanceCounters_SpamScansByAntispam(this IResourceProvider resourceProvider) =>
            resourceProvider.GetString("PerformanceCounters_SpamScansByAntispam");

        public static string GetString_PerformanceCounters_TrustedScansByAntispam(this IResourceProvider resourceProvider) =>
            resourceProvider.GetString("PerformanceCounters_TrustedScansByAntispam");

        public static string GetString_Service_BusinessRules_Antispam_ScanIsTimedOut(this IResourceProvider resourceProvider, string subject) =>
            string.Format(resourceProvider.GetString("Service_BusinessRules_Antispam_ScanIsTimedOut"), subject);

        public static string GetString_Service_BusinessRules_Antispam_BackupMessage(this IResourceProvider resourceProvider, string subject) =>
            string.Format(resourceProvider.GetString("Service_BusinessRules_Antispam_BackupMessage"), subject);

        public static string GetString_Service_BusinessRules_Antispam_ProcessException(this IResourceProvider resourceProvider, string exception, string from, string subject, string submitTime, string to) =>
            string.Format(resourceProvider.GetString("Service_BusinessRules_Antispam_ProcessException"), exception, from, subject, submitTime, to);

        public static string GetString_Antispam_OutboundMailDetected(this IResourceProvider resourceProvider, string cc, string from, string newHeaders, string messageId, string productName, string serverName, string subject, string to) =>
            string.Format(resourceProvider.GetString("Antispam_OutboundMailDetected"), cc, from, newHeaders, messageId, productName, serverName, subject, to);

        public static string GetString_FilterAction_Pass(this IResourceProvider resourceProvider) =>
            resourceProvider.GetString("FilterAction_Pass");

        public static string GetString_FilterAction_Continue(this IResourceProvider resourceProvider) =>
            resourceProvider.GetString("FilterAction_Continue");

        public static string GetString_FilterAction_RejectMessage(this IResourceProvider resourceProvider) =>
            resourceProvider.GetString("FilterAction_RejectMessage");

        public static string GetString_FilterAction_DoNothing(this IResourceProvider resourceProvider) =>
            resourceProvider.GetString("FilterAction_DoNothing");

        public static string GetString_FilterAction_Quarantine(this IResourceProvider resourceProvider) =>
            resourceProvider.GetString("FilterAction_Quarantine");

        public static string GetString_FilterAction_Delete(this IResourceProvider resourceProvider) =>
            resourceProvider.GetString("FilterAction_Delete");
    }
}

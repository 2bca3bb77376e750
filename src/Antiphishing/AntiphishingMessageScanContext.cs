/*
 * Maps an antiphishing scan result onto the generic antispam verdict, spam confidence level and
 * backup metadata that MessageScanContext asks for. Whether the mail checking result detected
 * phishing drives the verdict, the confidence level and the backup precondition.
 */
using Configuration.SecurityForExchange.Antispam.BusinessRules;
using InterceptorContext;
using Enterprise.ObjectStore;
using Enterprise.Scanning.Antiphishing;

using System;

namespace BusinessRules.Antispam.Antiphishing
{
    public sealed class AntiphishingMessageScanContext : MessageScanContext<IAntispamTransportMessage, AntiphishingScanResult>
    {
        /// <summary>
        /// Detected phishing maps to 9, the highest level used here. Anything else maps to 0.
        /// </summary>
        private const int MaxSpamConfidenceLevel = 9;
        private const int NotSpam = 0;

        public AntiphishingMessageScanContext(IAntispamTransportMessage message, AntiphishingScanResult scanResult, Func<IStoreObject> getContent, TimeSpan scanningTime)
            : base(message, scanResult, getContent, scanningTime)
        {
        }

        public override AntispamVerdict GetAntispamVerdict()
        {
            return ScanResult.MailCheckingResult.IsPhishingDetected()
                ? AntispamVerdict.Phishing
                : AntispamVerdict.Clean;
        }

        public override int GetSpamConfidenceLevel()
        {
            return ScanResult.MailCheckingResult.IsPhishingDetected()
                ? MaxSpamConfidenceLevel
                : NotSpam;
        }

        public override string GetScanResultStringForBackup()
        {
            // Only detected messages may be backed up. A non-phishing result fails this invariant
            // check before any verdict code is returned.
            Enterprise.Common.Guard.CheckInvariant(ScanResult.MailCheckingResult.IsPhishingDetected(), "It is expected that only 'detected' objects are backuped.");
            return BackupServices.ClientFacade.VerdictCodes.Phishing.ToString();
        }

        public override DateTime? GetDatabasesDateForBackup(IAntispamConfigurationProvider antispamConfigurationProvider)
        {
            // This reads the provider's current issue date at backup time, not the BasesIssueDate
            // stored in the scan result.
            return antispamConfigurationProvider.UpdateStatus.IssueDate;
        }

        public override BackupServices.ClientFacade.QuarantineBackupMetadata.MetadataSource GetMetadataSourceForBackup()
        {
            return BackupServices.ClientFacade.QuarantineBackupMetadata.MetadataSource.Desktop;
        }
    }
}

/*
 * Backs up scanned messages through the inherited Backuper and fills the backup metadata from the
 * scan context. A message is backed up when it did not come from quarantine and has
 * detect-on-routing set. Otherwise it is backed up when the action configured for its antispam
 * verdict requests a backup. After a backup the context is flagged, so later steps can see that it
 * happened.
 */
using System;
using Enterprise.Common.Localizing;
using Enterprise.Common.SystemInformation;
using InterceptorContext;
using Common.Messages;
using BackupServices.ClientFacade;
using BackupServices.ClientFacade.QuarantineBackupMetadata;
using BusinessRules.Scanning;

namespace BusinessRules.Antispam.OnScanActions
{
    public class MessageBackuper : Backuper
    {
        private readonly IAntispamConfigurationProvider _antispamConfigurationProvider;
        private readonly IResourceProvider _resourceProvider;

        public MessageBackuper(BackuperParameters backuperParameters, 
            IAntispamConfigurationProvider antispamConfigurationProvider,
            IResourceProvider resourceProvider) : 
            base(backuperParameters)
        {
            _antispamConfigurationProvider = antispamConfigurationProvider;
            _resourceProvider = resourceProvider;
        }

        /// <summary>
        /// Returns without changing the context when no backup is required.
        /// </summary>
        public void OnMessageScanned<TScanResult>(MessageScanContext<IAntispamTransportMessage, TScanResult> messageScanContext)
        {
            if (!ShouldMessageBeBackuped(messageScanContext))
            {
                return;
            }

            // The lambda fills the typed metadata, using the original subject and store object
            // rather than the current message state.
            this.BackupMessage(
                messageScanContext.Message,
                messageScanContext.OriginalSubject, 
                messageScanContext.OriginalStoreObject, 
                typedMetadata =>
                {
                    // Falls back to the current UTC time from the parameters' time provider when
                    // the context yields no database date.
                    typedMetadata.EngineDatabaseCreationTime = messageScanContext.GetDatabasesDateForBackup(_antispamConfigurationProvider) ?? Parameters.CurrentTimeProvider.GetCurrentUtcTime();
                    typedMetadata.Verdict = ScanStatusToVerdictCode(messageScanContext.GetScanResultStringForBackup());
                    typedMetadata.Source = messageScanContext.GetMetadataSourceForBackup();
                    // The stored object name is built from the original subject by the base class
                    // helper.
                    typedMetadata.ObjectName = CreateMessageFileName(messageScanContext.OriginalSubject);
                    typedMetadata.Type = MetadataType.Message;
                }
                );

            // Set only after BackupMessage returns, so an exception during backup leaves the flag
            // false.
            messageScanContext.WasBackuped = true;
        }

        /// <summary>
        /// Virtual so that derived classes can change the backup decision.
        /// </summary>
        protected virtual bool ShouldMessageBeBackuped<TScanResult>(MessageScanContext<IAntispamTransportMessage, TScanResult> messageScanContext)
        {
            // This case bypasses the configured action entirely.
            if (messageScanContext.MessageIsNotFromQuarantineAndHasDetectOnRouting())
            {
                return true;
            }
            
            var verdict = messageScanContext.GetAntispamVerdict();

            // The configured action for the verdict decides, for example a verdict whose action
            // has BackupMessage false is not backed up.
            return _antispamConfigurationProvider.GetActionFor(verdict).BackupMessage;
        }

        /// <summary>
        /// Supplies the localized log text for a backup, with the message subject inserted.
        /// </summary>
        protected override string CreateLogMessage(string messageSubject)
        {
            return _resourceProvider.GetString_Service_BusinessRules_Antispam_BackupMessage(messageSubject);
        }
    }
}

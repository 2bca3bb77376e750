/*
 * Writes an event log entry after an antispam scan, choosing between the mass mail notification
 * and the spam notification by the engine status. Mass mail has its own settings and number. Spam,
 * probable spam and blacklisted statuses share the spam settings. Every other status writes
 * nothing. Construction only forwards the logging dependencies to the base notifier.
 */
using System;
using Configuration.SecurityForExchange.Notifications;
using Enterprise.Common.Localizing;
using Enterprise.Common.Logging;
using Enterprise.Notifications.Transformation;
using Enterprise.Scanning.Antispam;
using BusinessRules.Antispam.Antiphishing;
using BusinessRules.Scanning;
using InterceptorContext;

namespace BusinessRules.Antispam.OnScanActions
{
    public sealed class AntispamMessageProcessedEventLogNotifier :
        MessageProcessedEventLogNotifierBase<IAntispamTransportMessage, AntispamScanResult>
    {
        public AntispamMessageProcessedEventLogNotifier(
            IEventLogLogger eventLogLogger,
            ITemplateTransformer templateTransformer,

            string eventLogCategory,
            IFormatProvider regionalSettingsCulture,
            IResourceProvider resourceProvider)
            : base(eventLogLogger, templateTransformer, eventLogCategory, regionalSettingsCulture, resourceProvider)
        {
        }

        /// <summary>
        /// Must be set before OnMessageScanned is called, since both notification branches read
        /// their settings from it.
        /// </summary>
        public IAntispamNotificationSubset AntispamNotificationSubset { get; set; }

        public void OnMessageScanned(MessageScanContext<IAntispamTransportMessage, AntispamScanResult> messageScanContext)
        {
			
			// The engine status is read once and then compared against each category below.
			var kasStatus = messageScanContext.ScanResult.EngineResult.Status;

			// If the status is mass mail but mass mail notifications are disabled, control falls
			// to the else branch. Mass mail is not one of the statuses listed there, so nothing is
			// logged.
			if (kasStatus == Exchange.Scanning.Antispam.Interfaces.JalsanorStatus.KassMassMail &&
                 AntispamNotificationSubset.MassMailNotificationSettings.IsEnabled)
            {
                Log(
                    AntispamNotificationSubset.MassMailNotificationSettings.BodyTemplate,
                    1026,
                    messageScanContext);
            }
            else if (kasStatus == Exchange.Scanning.Antispam.Interfaces.JalsanorStatus.KassSpam ||
                     kasStatus == Exchange.Scanning.Antispam.Interfaces.JalsanorStatus.KassProbableSpam || 
                     kasStatus == Exchange.Scanning.Antispam.Interfaces.JalsanorStatus.KassBlacklisted)
            {
                // The enabled check is nested, so a spam status with notifications disabled ends
                // here without logging.
                if (AntispamNotificationSubset.SpamNotificationSettings.IsEnabled)
                {
                    Log(
                        AntispamNotificationSubset.SpamNotificationSettings.BodyTemplate,
                        1025,
                        messageScanContext);
                }
            }
        }
    }
}

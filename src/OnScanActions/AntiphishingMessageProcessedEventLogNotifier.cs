/*
 * Writes an event log entry after an antiphishing scan, but only when the scan found phishing and
 * phishing notifications are turned on. The constructor passes the logger, template transformer,
 * event log category, culture and resources to the base notifier. The base Log method then renders
 * the configured body template for the scanned message.
 */
using System;
using System.ServiceModel;
using  Configuration.SecurityForExchange.Notifications;
using Enterprise.Common.Logging;
using Enterprise.Notifications.Transformation;
using Enterprise.Scanning.Antiphishing;
using BusinessRules.Antispam.Antiphishing;
using BusinessRules.Scanning;
using Enterprise.Common.Localizing;
using InterceptorContext;

namespace BusinessRules.Antispam.OnScanActions
{
    public sealed class AntiphishingMessageProcessedEventLogNotifier :
        MessageProcessedEventLogNotifierBase<IAntispamTransportMessage, AntiphishingScanResult>
    {
        public AntiphishingMessageProcessedEventLogNotifier(
            IEventLogLogger eventLogLogger,
            ITemplateTransformer templateTransformer,
            string eventLogCategory,
            IFormatProvider regionalSettingsCulture,
            IResourceProvider resourceProvider)
            : base(eventLogLogger, templateTransformer, eventLogCategory, regionalSettingsCulture, resourceProvider)
        {
        }

		/// <summary>
		/// Must be assigned before OnMessageScanned runs, because that method reads the phishing
		/// settings from it with no null check.
		/// </summary>
		public IAntispamNotificationSubset AntispamNotificationSubset { get; set; }

        public void OnMessageScanned(MessageScanContext<IAntispamTransportMessage, AntiphishingScanResult> messageScanContext)
		{
			var notificationSettings = AntispamNotificationSubset.PhishingNotificationSettings;
            // Both conditions must hold, so a phishing verdict with notifications disabled writes
            // nothing.
            if (messageScanContext.ScanResult.MailCheckingResult.IsPhishingDetected() && notificationSettings.IsEnabled)
            {
                // The phishing body template and the number 1027 go to the inherited Log method
                // together with the scan context.
                Log(
                    notificationSettings.BodyTemplate,
                    1027,
                    messageScanContext);
            }
        }
    }
}

/*
 * Reports outbound routing spam or phishing detections that did not come from quarantine. It
 * builds one localized text from the message's addresses, headers, id and subject, plus the
 * product and server names. That text goes both to the component log and, as an event description,
 * to the KSC events notifier. Nothing is reported when silent outbound detection was enabled at
 * construction.
 */
using AntispamTransportInterceptorContext;
using Common.Emailing;
using Enterprise.Common.Collections;
using Enterprise.Common.Logging;
using Enterprise.Ksc.Integration.Interfaces;
using Enterprise.Ksc.Integration.Interfaces.Events;
using Enterprise.Ksc.Integration.Interfaces.Events.Kse;
using Enterprise.Common.Localizing;
using BusinessRules.Scanning.Logging;
using System;
using Kse.Ksc.Integration.Interfaces;
using InterceptorContext;

namespace BusinessRules.Antispam.OnScanActions
{
    public sealed class OutboundMailDetectsLogWriter
    {
        private readonly IKseProductSpecificKscEventsNotifier _kscEventsNotifier;
        private readonly IComponentLogger<AntispamOutboundMailEvents> _componentLogger;
        private readonly IResourceProvider _resourceProvider;
        private readonly string _serverName;
        /// <summary>
        /// Fixed at construction, so a later configuration change does not affect an instance that
        /// already exists.
        /// </summary>
        private readonly bool _isSilentOutboundAntispamDetectionEnabled;

        public OutboundMailDetectsLogWriter(IKseProductSpecificKscEventsNotifier kscEventsNotifier, 
            IComponentLogger<AntispamOutboundMailEvents> componentLogger, IResourceProvider resourceProvider,
            string serverName, 
            bool isSilentOutboundAntispamDetectionEnabled)
        {
            _kscEventsNotifier = kscEventsNotifier;
            _componentLogger = componentLogger;
            _resourceProvider = resourceProvider;
            _serverName = serverName;
            _isSilentOutboundAntispamDetectionEnabled = isSilentOutboundAntispamDetectionEnabled;
        }

        public void OnMessageScanned(AntispamCompositeScanContext scanContext)
        {
            // The cheap quarantine check runs first; any of the three conditions stops the message
            // from being logged or sent as an event.
            if (scanContext.Message.IsMessageFromQuarantine || !MessageHasDetectOnRouting(scanContext) || _isSilentOutboundAntispamDetectionEnabled)
                return;

            var antispamTransportMessage = scanContext.Message;

            var messageLogText = ResourcesStringsResourceProviderHelper.GetString_Antispam_OutboundMailDetected(_resourceProvider,
                antispamTransportMessage.Cc,
                antispamTransportMessage.From,
                antispamTransportMessage.NewHeaders.JoinToString(Environment.NewLine),
                antispamTransportMessage.MessageId,
                EnterpriseResourcesStringsResourceProviderHelper.GetString_Common_ProductName(_resourceProvider),
                _serverName,
                antispamTransportMessage.Subject,
                antispamTransportMessage.To);

            _componentLogger.Write(messageLogText, AntispamOutboundMailEvents.OutboundMailDetected);

            // The same text is used as the KSC event description, so the component log and the KSC
            // event match.
            _kscEventsNotifier.NotifyEvent(_kscEventsNotifier.KscEventSettingsFactory.CreateOutboundMailDetectedEventSettings().ToKscEventWithDescription(messageLogText));
        }

        /// <summary>
        /// True only for routing-intercepted messages whose statistics verdict is phishing or spam;
        /// any other interceptor or verdict counts as no detection.
        /// </summary>
        private static bool MessageHasDetectOnRouting(AntispamCompositeScanContext scanContext)
        {
            return scanContext.Message.InterceptorType == MessageProperties.InterceptorType.Routing && 
                (scanContext.VerdictForStatistics == Statistics.AntispamVerdictForStatistics.PHISHING || 
                scanContext.VerdictForStatistics == Statistics.AntispamVerdictForStatistics.JALSANOR_STATUS_SPAM
                    );
        }
    }
}

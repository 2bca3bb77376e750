/*
 * Rewrites a scanned message's spam confidence level only when the configured action for its
 * antispam verdict asks for that header. It wraps the shared generic SCL modifier. It looks up the
 * action through the configuration provider, and it records a test event after each modification.
 */
using System.ServiceModel;
using Enterprise.Common.Logging;
using BusinessRules.Scanning;
using Configuration.SecurityForExchange.Antispam.BusinessRules;

namespace BusinessRules.Antispam.OnScanActions
{
    public sealed class AntispamMessageSclModifier<TScanResult>
    {
        /// <summary>
        /// Created by this class itself rather than injected, and used for the actual header
        /// change.
        /// </summary>
        private readonly BusinessRules.Scanning.MessageSclModifier<TScanResult> _messageSclModifier;
        private readonly IAntispamConfigurationProvider _antispamConfigurationProvider;
        private readonly IComponentLogger<AntispamMessagePostProcessorsEvents> _reactiveTestsLogger;

        public AntispamMessageSclModifier(
            IAntispamConfigurationProvider antispamConfigurationProvider,
            IComponentLogger<AntispamMessagePostProcessorsEvents> reactiveTestsLogger)
        {
            _antispamConfigurationProvider = antispamConfigurationProvider;
            _reactiveTestsLogger = reactiveTestsLogger;
            _messageSclModifier =
                new BusinessRules.Scanning.MessageSclModifier<TScanResult>();
        }

        public void OnMessageScanned(MessageScanContext<InterceptorContext.IAntispamTransportMessage, TScanResult> messageScanContext)
        {
            // The verdict is derived from the scan context, and the configuration maps it to the
            // action settings used below.
            IAntispamAction antispamAction =
                _antispamConfigurationProvider.GetActionFor(messageScanContext.GetAntispamVerdict());

            // When the action does not request the confidence level header, the message is left
            // untouched and no event is written.
            if (!antispamAction.AddSpamConfidenceLevelHeader) return;

            _messageSclModifier.ModifyMessageScl(messageScanContext);
            // Written only after the modification call returns, so the event marks messages whose
            // SCL was actually changed.
            _reactiveTestsLogger.Write(AntispamMessagePostProcessorsEvents.MessageSclWasModified);
        }
    }
}

/*
 * Sets a scanned message's filter action from the action that the antispam configuration assigns
 * to its verdict. Routing-intercepted outbound detections that did not come from quarantine then
 * get an override: they are either left alone silently or quarantined. Configuration is read on
 * every scan.
 */
using System.Collections.Generic;
using AntispamTransportInterceptorContext;
using Configuration.SecurityForExchange.Antispam.BusinessRules;
using InterceptorContext;

namespace BusinessRules.Antispam.OnScanActions
{
    public sealed class FilterActionChooser<TScanResult>
    {
        private readonly IAntispamConfigurationProvider _antispamConfigurationProvider;
        /// <summary>
        /// Translates configuration actions into interceptor actions; PassMessage becomes Continue,
        /// and the other three keep the same meaning.
        /// </summary>
        private readonly Dictionary<AntispamFilterAction, FilterAction> _filterActionMap = new Dictionary<AntispamFilterAction, FilterAction>
            {
                {AntispamFilterAction.PassMessage, FilterAction.Continue},
                {AntispamFilterAction.DoNothing, FilterAction.DoNothing},
                {AntispamFilterAction.Quarantine, FilterAction.Quarantine},
                {AntispamFilterAction.Delete, FilterAction.Delete}
            };

        public FilterActionChooser(IAntispamConfigurationProvider antispamConfigurationProvider)
        {
            _antispamConfigurationProvider = antispamConfigurationProvider;
        }

        public void OnMessageScanned(MessageScanContext<IAntispamTransportMessage, TScanResult> messageScanContext)
        {
            var antispamAction = _antispamConfigurationProvider.GetActionFor(messageScanContext.GetAntispamVerdict());

            // A clean verdict's pass action maps to Continue, which lets antiphishing run next.
            // Throws KeyNotFoundException if the configuration returns an action outside the four
            // mapped values.
            messageScanContext.FilterAction = _filterActionMap[antispamAction.Action];

            // This runs after the mapped action is set and takes precedence over it: silent
            // outbound detection gives DoNothing, otherwise the message is quarantined.
            if (messageScanContext.MessageIsNotFromQuarantineAndHasDetectOnRouting())
            {
                messageScanContext.FilterAction = _antispamConfigurationProvider.IsSilentOutboundAntispamDetectionEnabled
                    ? FilterAction.DoNothing : FilterAction.Quarantine;
            }
        }
    }
}

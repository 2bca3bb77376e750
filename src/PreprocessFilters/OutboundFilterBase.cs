/*
 * Base for preprocess filters whose skip decision depends on whether outbound mail protection is
 * enabled. Messages from quarantine are never skipped here. For all other messages the general
 * settings choose which of two abstract checks a subclass must supply. It also offers an
 * internal-recipients test based on the accepted domains provider.
 */
using System.Linq;
using BusinessRules.Scanning.Logging;
using BusinessRules.Scanning;
using BusinessRules.Scanning.AcceptedDomains;
using InterceptorContext;

namespace BusinessRules.Antispam.PreprocessFilters
{
    public abstract class OutboundFilterBase : PreprocessFilter<IAntispamTransportMessage>, IAntispamPreprocessFilter
    {
        private readonly IAcceptedDomainsProvider _acceptedDomainsProvider;

        protected OutboundFilterBase(
            IFilterLogger<IAntispamTransportMessage> logger,
            IAcceptedDomainsProvider acceptedDomainsProvider,
            IAntispamConfigurationProvider antispamConfigurationProvider)
            : base(logger)
        {
            _acceptedDomainsProvider = acceptedDomainsProvider;
            AntispamConfigurationProvider = antispamConfigurationProvider;
        }

        /// <summary>
        /// Exposed to subclasses so their skip checks can read further settings.
        /// </summary>
        protected IAntispamConfigurationProvider AntispamConfigurationProvider { get; }

        /// <summary>
        /// The enabled flag is re-read on every message, so a settings change affects the next
        /// message.
        /// </summary>
        protected override bool MustMessageBeSkipped(IAntispamTransportMessage message)
        {
            // Quarantine messages always go on to scanning regardless of the outbound setting.
            if (message.IsMessageFromQuarantine)
            {
                return false;
            }

            return AntispamConfigurationProvider.GeneralSettings.OutboundMailProtectionEnabled
                ? MustMessageBeSkippedWhenOutboundMailProtectionEnabled(message)
                : MustMessageBeSkippedWhenOutboundMailProtectionDisabled(message);
        }

        protected abstract bool MustMessageBeSkippedWhenOutboundMailProtectionDisabled(
            IAntispamTransportMessage message);

        protected abstract bool MustMessageBeSkippedWhenOutboundMailProtectionEnabled(IAntispamTransportMessage message);

        /// <summary>
        /// Every recipient must be internal; with no recipients, All returns true.
        /// </summary>
        protected bool AllRecipientsAreInternal(IMessage message)
        {
            return message.GetAllRecipientEmailAddresses().All(address => _acceptedDomainsProvider.IsAddressInternal(address));
        }
    }
}

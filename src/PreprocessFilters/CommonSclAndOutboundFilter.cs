/*
 * Decides whether to skip a message using the interceptor type, the message's SCL value and where
 * its recipients are, without writing statistics or headers.
 */
using BusinessRules.Scanning.AcceptedDomains;
using BusinessRules.Scanning.Logging;
using InterceptorContext;

namespace BusinessRules.Antispam.PreprocessFilters
{
	public class CommonSclAndOutboundFilter : OutboundFilterBase
	{
		public CommonSclAndOutboundFilter(
			IFilterLogger<IAntispamTransportMessage> logger,
			IAcceptedDomainsProvider acceptedDomainsProvider,
			IAntispamConfigurationProvider antispamConfigurationProvider)
			: base(logger, acceptedDomainsProvider, antispamConfigurationProvider)
		{
		}

		protected override bool MustMessageBeSkippedWhenOutboundMailProtectionDisabled(IAntispamTransportMessage message)
		{
			var isComingFromRouting = message.InterceptorType == MessageProperties.InterceptorType.Routing;
			// An SCL of -1 is treated as trusted, and such messages are skipped.
			var isTrusted = message.GetScl() == -1;

			// With outbound protection off, every routing-interceptor message is skipped
			// regardless of SCL.
			return isComingFromRouting || isTrusted;
		}

		protected override bool MustMessageBeSkippedWhenOutboundMailProtectionEnabled(IAntispamTransportMessage message)
		{
			// Example: internal origin with one external recipient is outbound, so it is scanned
			// on routing but skipped on SMTP. Internal origin with only internal recipients is
			// skipped on routing and scanned on SMTP.
			var isOutboundToExternals = message.IsInternalOrigin() && !AllRecipientsAreInternal(message);

			var isFromRoutingNotOutbound = message.InterceptorType == MessageProperties.InterceptorType.Routing && !isOutboundToExternals;
			var isFromSmtpOutbound = message.InterceptorType == MessageProperties.InterceptorType.Smtp && isOutboundToExternals;

			return isFromRoutingNotOutbound || isFromSmtpOutbound;
		}
	}
}

/*
 * Treats a message as coming from a trusted source only if its connector is trusted and the
 * advanced settings do not ignore connection trust. Those settings are read again on every call.
 */
using InterceptorContext;

namespace BusinessRules.Antispam
{
	public sealed class TrustedMessageChecker
	{
		private readonly IAntispamConfigurationProvider _antispamConfigurationProvider;

		public TrustedMessageChecker(IAntispamConfigurationProvider antispamConfigurationProvider)
		{
			_antispamConfigurationProvider = antispamConfigurationProvider;
		}

		public bool IsTrustedSource(IAntispamTransportMessage message)
		{
			return message.IsTrustedConnector && !_antispamConfigurationProvider.AdvancedSettings.IgnoreConnectionTrust;
		}
	}
}

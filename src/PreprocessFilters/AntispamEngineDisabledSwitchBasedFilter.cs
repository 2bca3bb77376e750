/*
 * Skips antispam for a message whenever the general settings mark the engine as disabled.
 */
using BusinessRules.Scanning.Logging;
using InterceptorContext;

namespace BusinessRules.Antispam.PreprocessFilters
{
	public sealed class AntispamEngineDisabledSwitchBasedFilter : SwitchBasedFilter
	{
		public AntispamEngineDisabledSwitchBasedFilter(
			IFilterLogger<IAntispamTransportMessage> logger,
			IAntispamConfigurationProvider antispamConfigurationProvider,
			string interceptorStatusHeaderName) : base(logger, antispamConfigurationProvider, interceptorStatusHeaderName)
		{
		}

		protected override bool MustMessageBeSkipped(IAntispamTransportMessage message)
		{
			// The message is not consulted, so every message gets the same answer while the
			// setting holds.
			return AntispamConfigurationProvider.GeneralSettings.JalsanorEngineDisabled;
		}
	}
}

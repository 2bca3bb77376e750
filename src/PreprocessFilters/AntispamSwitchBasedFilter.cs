/*
 * Skips antispam for every message while protection is switched off in the general settings.
 */
using BusinessRules.Scanning.Logging;
using InterceptorContext;

namespace BusinessRules.Antispam.PreprocessFilters
{
	public sealed class AntispamSwitchBasedFilter : SwitchBasedFilter
	{
		public AntispamSwitchBasedFilter(
			IFilterLogger<IAntispamTransportMessage> logger,
			IAntispamConfigurationProvider antispamConfigurationProvider,
			string interceptorStatusHeaderName) : base(logger, antispamConfigurationProvider, interceptorStatusHeaderName)
		{
		}

		protected override bool MustMessageBeSkipped(IAntispamTransportMessage message)
		{
			// Negated because the setting says whether protection is on, while this method answers
			// whether to skip.
			return !AntispamConfigurationProvider.GeneralSettings.ProtectionEnabled;
		}
	}
}

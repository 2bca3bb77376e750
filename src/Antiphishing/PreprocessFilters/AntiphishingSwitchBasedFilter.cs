/*
 * A preprocess filter that skips antiphishing for every message when both the standard and the
 * WMUF phishing checkers are disabled in configuration.
 */
using InterceptorContext;

using BusinessRules.Antispam.PreprocessFilters;

namespace BusinessRules.Antispam.Antiphishing.PreprocessFilters
{
    public sealed class AntiphishingSwitchBasedFilter : SwitchBasedFilter
    {
        public AntiphishingSwitchBasedFilter(BusinessRules.Scanning.Logging.IFilterLogger<IAntispamTransportMessage> logger, IAntispamConfigurationProvider antispamConfigurationProvider, string interceptorStatusHeaderName) 
            : base(logger, antispamConfigurationProvider, interceptorStatusHeaderName)
        {
        }

        protected override bool MustMessageBeSkipped(IAntispamTransportMessage message)
        {
            // The decision depends only on configuration, never on the message. For example,
            // standard off with WMUF on still lets the message through to scanning.
            return !AntispamConfigurationProvider.UseStandardPhishingChecker && !AntispamConfigurationProvider.UseWmufPhishingChecker;
        }
    }
}

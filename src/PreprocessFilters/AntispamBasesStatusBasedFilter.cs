/*
 * Tells the status-based base filter where to read the update status, which is the antispam
 * configuration provider's. When the base filter calls UpdateProperties, the message gets the
 * interceptor status header with the BasesOutdated description.
 */
using BusinessRules.Scanning;
using BusinessRules.Scanning.Logging;
using Common.Emailing;
using Enterprise.Common.Utilities;
using Enterprise.Configuration.Subsets.Updates;
using InterceptorContext;

namespace BusinessRules.Antispam.PreprocessFilters
{
	public sealed class AntispamBasesStatusBasedFilter : BasesStatusBasedFilter<IAntispamTransportMessage>, IAntispamPreprocessFilter
	{
		private readonly IAntispamConfigurationProvider _antispamConfigurationProvider;

		public AntispamBasesStatusBasedFilter(IFilterLogger<IAntispamTransportMessage> filterlogger, string interceptorStatusHeaderName, IAntispamConfigurationProvider antispamConfigurationProvider)
			: base(filterlogger, interceptorStatusHeaderName)
		{
			_antispamConfigurationProvider = antispamConfigurationProvider;
		}

		protected override void UpdateProperties(IAntispamTransportMessage message)
		{
			message.AddHeaders(new[] { new MessageHeader { Name = InterceptorStatusHeaderName, Value = EnumDescription.TryGet(InterceptorStatus.BasesOutdated) } });
		}

		protected override IUpdateStatus GetUpdateStatus()
		{
			// Read from the provider on each call, so a newer update status is seen without
			// rebuilding the filter.
			return _antispamConfigurationProvider.UpdateStatus;
		}
	}
}

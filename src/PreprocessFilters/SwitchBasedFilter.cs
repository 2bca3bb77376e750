/*
 * Base for preprocess filters that skip messages according to product settings. Subclasses read
 * these settings through the configuration provider. Messages that go through UpdateProperties get
 * a status header saying they were skipped by product settings.
 */
using Enterprise.Common.Utilities;
using BusinessRules.Scanning.Logging;
using BusinessRules.Scanning;
using Common.Emailing;
using InterceptorContext;

namespace BusinessRules.Antispam.PreprocessFilters
{
	public abstract class SwitchBasedFilter : PreprocessFilter<IAntispamTransportMessage>, IAntispamPreprocessFilter
	{
	    private readonly string _interceptorStatusHeaderName;
		/// <summary>
		/// Set only in the constructor and exposed to subclasses for their skip decisions.
		/// </summary>
		protected IAntispamConfigurationProvider AntispamConfigurationProvider { get; private set; }
		
		protected SwitchBasedFilter(
            IFilterLogger<IAntispamTransportMessage> filterlogger, 
            IAntispamConfigurationProvider antispamConfigurationProvider,
            string interceptorStatusHeaderName)
			: base(filterlogger)
		{
			AntispamConfigurationProvider = antispamConfigurationProvider;
		    _interceptorStatusHeaderName = interceptorStatusHeaderName;
		}

		/// <summary>
		/// Every subclass gets the same status value under the configured header name.
		/// </summary>
		protected override void UpdateProperties(IAntispamTransportMessage message)
	    {
	        message.AddHeaders(new MessageHeader
	        {
	            Name = _interceptorStatusHeaderName,
	            Value = InterceptorStatus.SkippedByProductSettings.TryGet()
	        });
	    }
	}
}

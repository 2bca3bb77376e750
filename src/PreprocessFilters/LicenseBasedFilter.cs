/*
 * Skips messages from scanning when the current licensing status is not functional, and marks them
 * with a license error status header. For every message checked, it fetches the licensing provider
 * and licensing logger through factories and writes the license state to the log. Only then does
 * it decide whether to skip.
 */
using System;
using BusinessRules.Scanning.Logging;
using BusinessRules.Scanning;
using Common.Emailing;
using Enterprise.Common;
using Enterprise.Common.Licensing;
using Enterprise.Common.Localizing;
using Enterprise.Common.Logging;
using Enterprise.Common.Utilities;
using Enterprise.Eka.Interfaces.Licensing;
using Enterprise.Licensing;
using InterceptorContext;

namespace BusinessRules.Antispam.PreprocessFilters
{
    public sealed class LicenseBasedFilter : PreprocessFilter<IAntispamTransportMessage>, IAntispamPreprocessFilter
	{
	    /// <summary>
	    /// Both are factories that are invoked on every message rather than once at construction.
	    /// </summary>
	    private readonly Func<IComponentLogger<LicensingEventType>> _getLicensingComponentLogger;
	    private readonly Func<ILicensingStatusProvider> _getLicensingProvider;
	    private readonly string _interceptorStatusHeaderName;
		private readonly IResourceProvider _resourceProvider;

		public LicenseBasedFilter(
            IFilterLogger<IAntispamTransportMessage> filterlogger, 
            IResourceProvider resourceProvider,
            Func<ILicensingStatusProvider> getLicensingProvider, 
            Func<IComponentLogger<LicensingEventType>> getLicensingComponentLogger,
            string interceptorStatusHeaderName) : base(filterlogger)
		{
		    _getLicensingProvider = getLicensingProvider;
		    _getLicensingComponentLogger = getLicensingComponentLogger;
		    _interceptorStatusHeaderName = interceptorStatusHeaderName;
			_resourceProvider = resourceProvider;
		}

	    protected override bool MustMessageBeSkipped(IAntispamTransportMessage message)
	    {
            // The status info carries the IsFunctional flag that decides skipping below.
            var isLicensed = _getLicensingProvider().GetLicensingStatusInfo();

	        // A null logger from the factory raises ContractViolationException instead of failing
	        // later in the log helper.
	        var componentLogger = _getLicensingComponentLogger().
                GetNotNull(() => new ContractViolationException("GetLogger() return null"));

            // The license status is logged for each checked message, whether or not it is skipped.
            LicenseLogHelper.WriteToLog(componentLogger, isLicensed, _resourceProvider);
            
	        // For example, when IsFunctional is false, this returns true and the message is
	        // skipped.
	        return !isLicensed.IsFunctional;
	    }

	    /// <summary>
	    /// Adds the interceptor status header carrying the license error value under the configured
	    /// header name.
	    /// </summary>
	    protected override void UpdateProperties(IAntispamTransportMessage message)
	    {
	       message.AddHeaders(new MessageHeader
	       {
               Name = _interceptorStatusHeaderName,
               Value = InterceptorStatus.LicenseError.TryGet()
	       });
	    }
	}
}

using BusinessRules.Scanning;
using InterceptorContext;

namespace BusinessRules.Antispam.PreprocessFilters
{
	/// <summary>
	/// A filter that runs before any scan and may take the message out of scanning.
	/// </summary>
	public interface IAntispamPreprocessFilter : IHandler<IAntispamTransportMessage>
	{
	}
}

using Enterprise.Scanning.Antispam;
using InterceptorContext;

namespace BusinessRules.Antispam
{
	/// <summary>
	/// Gets the engine's result before anything else sees it, and may replace it.
	/// </summary>
	public interface IAntispamAfterScanProcessor
	{
		AntispamScanResult ProcessScanResult(AntispamScanResult scanResult, IAntispamTransportMessage message);
	}
}

/*
 * Writes statistics for a deferred message, or a scanned message's verdict and size.
 */
namespace BusinessRules.Antispam.Statistics
{
	public interface IAntispamStatisticsWriter
	{
		void WriteStatisticsForDeferredMessage();

		void WriteStatisticsForScannedMessage(AntispamVerdictForStatistics verdict, long messageSize);
	}
}

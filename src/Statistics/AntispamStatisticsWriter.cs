/*
 * Writes statistics to a single sink fixed at construction, unlike the filters, which get their
 * sink from a delegate. Deferred messages use the deferred factory, which takes no arguments.
 * Scanned messages use the regular factory with the given verdict and size.
 */
using BusinessRules.Antispam.ContentReputation.Statistics;
using Enterprise.Statistics.Schema;

namespace BusinessRules.Antispam.Statistics
{
	public sealed class AntispamStatisticsWriter : IAntispamStatisticsWriter
	{
		private readonly IStatisticsComponentDataSink _statisticsComponentDataSink;
		private readonly IAntispamStatisticsComponentDataFactory _antispamStatisticsComponentDataFactory;
		private readonly IAntispamDeferredStatisticsComponentDataFactory _antispamDeferredStatisticsComponentDataFactory;

		public AntispamStatisticsWriter(
			IStatisticsComponentDataSink statisticsComponentDataSink,
			IAntispamStatisticsComponentDataFactory antispamStatisticsComponentDataFactory,
			IAntispamDeferredStatisticsComponentDataFactory antispamDeferredStatisticsComponentDataFactory)
		{
			_statisticsComponentDataSink = statisticsComponentDataSink;
			_antispamStatisticsComponentDataFactory = antispamStatisticsComponentDataFactory;
			_antispamDeferredStatisticsComponentDataFactory = antispamDeferredStatisticsComponentDataFactory;
		}

		public void WriteStatisticsForDeferredMessage()
		{
			_statisticsComponentDataSink.PutData(_antispamDeferredStatisticsComponentDataFactory.CreateAntispamDeferredStatisticsComponentData());
		}

		/// <summary>
		/// The long size is narrowed to int before the record is created, because the factory takes
		/// an int size.
		/// </summary>
		public void WriteStatisticsForScannedMessage(AntispamVerdictForStatistics verdict, long messageSize)
		{
			_statisticsComponentDataSink.PutData(_antispamStatisticsComponentDataFactory.CreateAntispamStatisticsComponentData(verdict, (int)messageSize));
		}
	}
}

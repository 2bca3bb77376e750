using BusinessRules.Antispam.ContentReputation.Statistics;
using Enterprise.Statistics.Schema;

namespace BusinessRules.Antispam.Statistics
{
	public sealed class AntispamStatisticsWriter : IAntispamStatisticsWriter
	{
		private readonly IStatisticsComponentDataSink _statisticsComponentDataSink;
		private readonly IAntispamStatisticsComponentDataFactory _antispamStatisticsSchemaItemFactory;
		private readonly IAntispamDeferredStatisticsComponentDataFactory _antispamDeferredStatisticsSchemaFactory;

		public AntispamStatisticsWriter(
			IStatisticsComponentDataSink statisticsComponentDataSink,
			IAntispamStatisticsComponentDataFactory antispamStatisticsSchemaItemFactory,
			IAntispamDeferredStatisticsComponentDataFactory antispamDeferredStatisticsSchemaFactory)
		{
			_statisticsComponentDataSink = statisticsComponentDataSink;
			_antispamStatisticsSchemaItemFactory = antispamStatisticsSchemaItemFactory;
			_antispamDeferredStatisticsSchemaFactory = antispamDeferredStatisticsSchemaFactory;
		}

		public void WriteStatisticsForDeferredMessage()
		{
			_statisticsComponentDataSink.PutData(_antispamDeferredStatisticsSchemaFactory.CreateAntispamDeferredStatisticsComponentData());
		}

		public void WriteStatisticsForScannedMessage(AntispamVerdictForStatistics verdict, long messageSize)
		{
			// The size is cast to int without a check; for a 3,000,000,000-byte message the
			// unchecked cast wraps to -1,294,967,296.
			_statisticsComponentDataSink.PutData(_antispamStatisticsSchemaItemFactory.CreateAntispamStatisticsComponentData(verdict, (int)messageSize));
		}
	}
}

/*
 * Builds statistics data for one message from its verdict and size.
 */
namespace BusinessRules.Antispam.Statistics
{
	public interface IAntispamStatisticsComponentDataFactory
	{
		AntispamStatisticsComponentData CreateAntispamStatisticsComponentData(AntispamVerdictForStatistics verdict, int messageSize);
	}
}

/*
 * Creates statistics records stamped with the server FQDN supplied at construction, so every
 * record from one factory shares the same server key.
 */
using Enterprise.Common;

namespace BusinessRules.Antispam.Statistics
{
	public sealed class AntispamStatisticsComponentDataFactory : IAntispamStatisticsComponentDataFactory
	{
		private readonly string _serverFqdn;

		public AntispamStatisticsComponentDataFactory(string serverFqdn)
		{
			AdvancedGuard.CheckValuesNotNull(new { serverFqdn });

			_serverFqdn = serverFqdn;
		}

		public AntispamStatisticsComponentData CreateAntispamStatisticsComponentData(
			AntispamVerdictForStatistics verdict, int messageSize)
		{
			return new AntispamStatisticsComponentData(_serverFqdn, verdict, messageSize);
		}
	}
}

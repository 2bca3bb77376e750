/*
 * Creates deferred-message statistics entries that all carry the server identifier given at
 * construction. A new instance with a count of 1 is returned on every call.
 */
using Enterprise.Statistics;

namespace BusinessRules.Antispam.ContentReputation.Statistics
{
    public sealed class AntispamDeferredStatisticsComponentDataFactory : IAntispamDeferredStatisticsComponentDataFactory
    {
        private readonly string _serverIdentifier;

        public AntispamDeferredStatisticsComponentDataFactory(string serverIdentifier)
        {
            _serverIdentifier = serverIdentifier;
        }

        public AntispamDeferredStatisticsComponentData CreateAntispamDeferredStatisticsComponentData()
        {
            return new AntispamDeferredStatisticsComponentData(
                _serverIdentifier);
        }
    }
}

/*
 * Builds the content reputation dashboard figures. The first is the deferred-message count
 * recorded for this server in antispam deferred statistics. The second is the number of message
 * records currently held in the content reputation quarantine registry. Both are read again on
 * every GetContentReputationStatistics call.
 */
using Enterprise.Common;
using Enterprise.Statistics;
using System.Linq;

namespace BusinessRules.Antispam.ContentReputation.Statistics
{
    public sealed class ContentReputationStatisticsProvider : Common.Dashboard.IContentReputationStatisticsProvider
    {
        private readonly Enterprise.Common.ICurrentTimeProvider _currentTimeProvider;
        private readonly Enterprise.Statistics.Core.IStatisticsDataLoader _statisticsDataLoader;
        private readonly Enterprise.Statistics.Schema.StatisticsSchema _antispamDeferredStatisticsSchema;
        private readonly IContentReputationQuarantineRegistry _contentReputationQuarantineRegistry;
        private readonly AntispamDeferredStatisticsConvertor _antispamDeferredStatisticsConvertor = new AntispamDeferredStatisticsConvertor();
        private readonly string _serverFqdn;

        public ContentReputationStatisticsProvider(IContentReputationQuarantineRegistry contentReputationQuarantineRegistry, Enterprise.Statistics.Core.IStatisticsDataLoader statisticsDataLoader, Enterprise.Common.ICurrentTimeProvider currentTimeProvider, string serverFqdn, Enterprise.Statistics.Schema.StatisticsSchema antispamDeferredStatisticsSchema)
        {
            _contentReputationQuarantineRegistry = contentReputationQuarantineRegistry;
            _statisticsDataLoader = statisticsDataLoader;
            _currentTimeProvider = currentTimeProvider;
            _serverFqdn = serverFqdn;
            _antispamDeferredStatisticsSchema = antispamDeferredStatisticsSchema;
        }

        public Common.Dashboard.ContentReputationStatistics GetContentReputationStatistics()
        {
            return new Common.Dashboard.ContentReputationStatistics(GetTotalDeferredMessagesCount(), GetDeferredMessagesQueueLength());
        }

        private long GetTotalDeferredMessagesCount()
        {
            // TimeFrame is given midnight UTC of the next day; for example, any time on day D
            // yields D+1 at 00:00.
            var rawStatisticsDataItems = _statisticsDataLoader.Load(_antispamDeferredStatisticsSchema, new TimeFrame(_currentTimeProvider.GetCurrentUtcTime().Date.AddDays(1)));

            var statistics = _antispamDeferredStatisticsConvertor.Convert(rawStatisticsDataItems);
            // Single() requires the converted statistics to hold exactly one item and throws
            // otherwise. That item's entries are then narrowed to this server by a
            // case-insensitive FQDN match.
            var antispamDeferredStatisticsDataItems = statistics.StatisticsItems.Single().Items.Where(item => string.Equals(item.ServerIdentifier, _serverFqdn, System.StringComparison.OrdinalIgnoreCase)).ToArray();
            // When no entry matches this server, the count is reported as 0 rather than failing.
            if (!antispamDeferredStatisticsDataItems.Any())
            {
                return 0;
            }

            // More than one entry for the same server makes Single() throw.
            return antispamDeferredStatisticsDataItems.Single().Count;
        }

        private long GetDeferredMessagesQueueLength()
        {
            return _contentReputationQuarantineRegistry.GetMessageRecordsCount();
        }
    }
}

/*
 * Report row with a deferred-message count for one server identifier.
 */
using Enterprise.Statistics;

namespace BusinessRules.Antispam.ContentReputation.Statistics
{
    public sealed class AntispamDeferredStatisticsDataItem
    {
        public long Count { get; set; }
        
        public string ServerIdentifier { get; set; }
    }
}

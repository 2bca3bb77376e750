/*
 * Represents one deferred-message statistics entry for a server, under the named statistics
 * schema. The server identifier is the key, and the count is the accumulated field.
 */
using Enterprise.Statistics;
using Enterprise.Statistics.Core;

namespace BusinessRules.Antispam.ContentReputation.Statistics
{
    [System.Serializable]
    [StatisticsComponent("AntispamDeferredStatisticsSchema")]
    public sealed class AntispamDeferredStatisticsComponentData
    {
        public AntispamDeferredStatisticsComponentData(string serverIdentifier)
        {
            ServerIdentifier = serverIdentifier;
            // Each new instance counts as one occurrence, so every deferred message contributes 1
            // to the accumulated count.
            Count = 1L;
        }

        [Key]
        public string ServerIdentifier { get; private set; }
        
        [Accumulator]
        public long Count { get; private set; }

        public override string ToString()
        {
            return $"{nameof(ServerIdentifier)}: {ServerIdentifier}, {nameof(Count)}: {Count}";
        }
    }
}

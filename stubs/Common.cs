// Replacement for the product's common mail and dashboard library: only the members this component calls.
namespace Common.Emailing
{
    public sealed class MessageHeader
    {
        public string Name { get; set; }
        public string Value { get; set; }

        public override string ToString() => $"{Name}: {Value}";
    }
}

namespace Common.Dashboard
{
    /// <summary>
    /// What the dashboard asks of the content reputation feature.
    /// </summary>
    public interface IContentReputationStatisticsProvider
    {
        ContentReputationStatistics GetContentReputationStatistics();
    }

    public sealed class ContentReputationStatistics
    {
        public ContentReputationStatistics(long totalDeferredMessagesCount, long deferredMessagesQueueLength)
        {
            TotalDeferredMessagesCount = totalDeferredMessagesCount;
            DeferredMessagesQueueLength = deferredMessagesQueueLength;
        }

        public long TotalDeferredMessagesCount { get; }

        public long DeferredMessagesQueueLength { get; }
    }
}

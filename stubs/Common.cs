using System;
using System.Collections.Generic;
using System.IO;

namespace Common.Emailing
{
    // used by: AntispamMassMailAfterScanProcessor.cs, ContentReputation/ContentReputationService.cs, OnScanActions/MessageHeadersWriter.cs, PreprocessFilters/AntispamBasesStatusBasedFilter.cs, PreprocessFilters/AntispamOutboundFilter.cs, PreprocessFilters/IpWhitelistBasedFilter.cs, PreprocessFilters/LicenseBasedFilter.cs, PreprocessFilters/SenderAddressBasedFilter.cs, PreprocessFilters/SwitchBasedFilter.cs
    public sealed class MessageHeader
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
namespace Common.Dashboard
{
    // used by: ContentReputation/Statistics/ContentReputationStatisticsProvider.cs
    public interface IContentReputationStatisticsProvider { }
    // used by: ContentReputation/Statistics/ContentReputationStatisticsProvider.cs
    public sealed class ContentReputationStatistics
    {
        public ContentReputationStatistics(long totalDeferredMessagesCount, long deferredMessagesQueueLength) { }
    }
}

using System;
using System.Collections.Generic;
using System.IO;

namespace Enterprise.Statistics
{
    // used by: (other missing types only)
    public sealed class StatisticsComponentAttribute : Attribute
    {
        public StatisticsComponentAttribute(string schemaName) { }
    }
    // used by: (other missing types only)
    public sealed class KeyAttribute : Attribute { }
    // used by: (other missing types only)
    public sealed class AccumulatorAttribute : Attribute { }
    // used by: ContentReputation/Statistics/ContentReputationStatisticsProvider.cs
    public sealed class TimeFrame
    {
        public TimeFrame(DateTime end) { }
    }
}
namespace Enterprise.Statistics.Core
{
    // used by: ContentReputation/Statistics/AntispamDeferredStatisticsConvertor.cs
    public sealed class StatisticsData
    {
        public long AccumulatedObjectsCount() { throw null; }
        public string StringValue(string propertyName) { throw null; }
    }
    // used by: ContentReputation/Statistics/ContentReputationStatisticsProvider.cs
    public interface IStatisticsDataLoader
    {
        IEnumerable<StatisticsData> Load(Enterprise.Statistics.Schema.StatisticsSchema schema, TimeFrame timeFrame);
    }
}
namespace Enterprise.Statistics.Schema
{
    // used by: ContentReputation/Statistics/ContentReputationStatisticsProvider.cs
    public sealed class StatisticsSchema { }
    // used by: PreprocessFilters/AntispamOutboundFilter.cs, PreprocessFilters/IpWhitelistBasedFilter.cs, PreprocessFilters/PostmasterFilter.cs, PreprocessFilters/RecipientAddressBasedFilter.cs, PreprocessFilters/SenderAddressBasedFilter.cs, Statistics/AntispamStatisticsWriter.cs
    public interface IStatisticsComponentDataSink
    {
        void PutData(object data);
    }
}
namespace Enterprise.Statistics.Reports
{
    // used by: ContentReputation/Statistics/AntispamDeferredStatisticsConvertor.cs
    public abstract class GenericReportStatisticsDataConvertor<TData, TItem>
    {
        public TData Convert(IEnumerable<Enterprise.Statistics.Core.StatisticsData> statisticsData) { throw null; }
        protected abstract TItem ConvertResultItem(Enterprise.Statistics.Core.StatisticsData statisticsData);
        protected string GetResultItemPropertyName<TProperty>(System.Linq.Expressions.Expression<Func<TItem, TProperty>> property) { throw null; }
    }
}
namespace Enterprise.Statistics.Reports.Model
{
    // used by: ContentReputation/Statistics/AntispamDeferredStatisticsConvertor.cs
    public sealed class GenericReportStatisticsData<TItem>
    {
        public IEnumerable<GenericReportStatisticsItem<TItem>> StatisticsItems;
    }
    // used by: (other missing types only)
    public sealed class GenericReportStatisticsItem<TItem>
    {
        public IEnumerable<TItem> Items;
    }
}

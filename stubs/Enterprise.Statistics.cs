// Replacement for the product's statistics service: only the members this component calls. The store
// keeps every record in memory with its time stamp; loading groups a schema's records of a time frame
// by their [Key] properties and sums their [Accumulator] properties.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Enterprise.Common;
using Enterprise.Statistics.Core;
using Enterprise.Statistics.Reports.Model;
using Enterprise.Statistics.Schema;

namespace Enterprise.Statistics
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class StatisticsComponentAttribute : Attribute
    {
        public StatisticsComponentAttribute(string schemaName)
        {
            SchemaName = schemaName;
        }

        public string SchemaName { get; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class KeyAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class AccumulatorAttribute : Attribute { }

    /// <summary>
    /// The day that ends at the given time.
    /// </summary>
    public sealed class TimeFrame
    {
        public TimeFrame(DateTime end)
        {
            Start = end.AddDays(-1);
            End = end;
        }

        public DateTime Start { get; }

        public DateTime End { get; }

        public bool Contains(DateTime time) => time >= Start && time < End;
    }

    public sealed class StatisticsStore : IStatisticsComponentDataSink, IStatisticsDataLoader
    {
        private readonly ICurrentTimeProvider _currentTimeProvider;
        private readonly List<(DateTime Time, string Schema, object Data)> _records = new List<(DateTime, string, object)>();

        public StatisticsStore(ICurrentTimeProvider currentTimeProvider)
        {
            _currentTimeProvider = currentTimeProvider;
        }

        /// <summary>
        /// The data must be of a class marked with [StatisticsComponent].
        /// </summary>
        public void PutData(object data)
        {
            var schema = new StatisticsSchema(data.GetType());
            lock (_records)
            {
                _records.Add((_currentTimeProvider.GetCurrentUtcTime(), schema.Name, data));
            }
        }

        public IEnumerable<StatisticsData> Load(StatisticsSchema schema, TimeFrame timeFrame)
        {
            object[] records;
            lock (_records)
            {
                records = _records.Where(record => record.Schema == schema.Name && timeFrame.Contains(record.Time)).Select(record => record.Data).ToArray();
            }

            return records
                .GroupBy(record => string.Join("\u0001", PropertiesWith<KeyAttribute>(record).Select(property => property.GetValue(record))))
                .Select(group => new StatisticsData(group.ToArray()))
                .ToArray();
        }

        internal static IEnumerable<PropertyInfo> PropertiesWith<TAttribute>(object data) where TAttribute : Attribute =>
            data.GetType().GetProperties().Where(property => property.IsDefined(typeof(TAttribute)));
    }
}

namespace Enterprise.Statistics.Core
{
    /// <summary>
    /// The records that share one key: the key values, the summed accumulators and the count.
    /// </summary>
    public sealed class StatisticsData
    {
        private readonly object[] _records;

        public StatisticsData(object[] records)
        {
            _records = records;
        }

        public long AccumulatedObjectsCount() => _records.Length;

        /// <summary>
        /// A key property's value, or an accumulator's sum, as text.
        /// </summary>
        public string StringValue(string propertyName)
        {
            var property = _records[0].GetType().GetProperty(propertyName) ?? throw new ArgumentException("No statistics property " + propertyName, nameof(propertyName));
            return property.IsDefined(typeof(AccumulatorAttribute))
                ? _records.Sum(record => Convert.ToInt64(property.GetValue(record))).ToString()
                : property.GetValue(_records[0])?.ToString();
        }
    }

    public interface IStatisticsDataLoader
    {
        IEnumerable<StatisticsData> Load(StatisticsSchema schema, TimeFrame timeFrame);
    }
}

namespace Enterprise.Statistics.Schema
{
    public sealed class StatisticsSchema
    {
        public StatisticsSchema(Type componentDataType)
        {
            Name = componentDataType.GetCustomAttribute<StatisticsComponentAttribute>()?.SchemaName
                   ?? throw new ArgumentException(componentDataType.Name + " is not a statistics component.", nameof(componentDataType));
        }

        public string Name { get; }
    }

    public interface IStatisticsComponentDataSink
    {
        void PutData(object data);
    }
}

namespace Enterprise.Statistics.Reports
{
    /// <summary>
    /// Turns loaded statistics into a report (TData is GenericReportStatisticsData of TItem) with one
    /// statistics item that holds a row per record group.
    /// </summary>
    public abstract class GenericReportStatisticsDataConvertor<TData, TItem>
    {
        public TData Convert(IEnumerable<StatisticsData> statisticsData) =>
            (TData)(object)new GenericReportStatisticsData<TItem>
            {
                StatisticsItems = new[] { new GenericReportStatisticsItem<TItem> { Items = statisticsData.Select(ConvertResultItem).ToArray() } }
            };

        protected abstract TItem ConvertResultItem(StatisticsData statisticsData);

        protected string GetResultItemPropertyName<TProperty>(Expression<Func<TItem, TProperty>> property) =>
            ((MemberExpression)property.Body).Member.Name;
    }
}

namespace Enterprise.Statistics.Reports.Model
{
    public sealed class GenericReportStatisticsData<TItem>
    {
        public IEnumerable<GenericReportStatisticsItem<TItem>> StatisticsItems;
    }

    public sealed class GenericReportStatisticsItem<TItem>
    {
        public IEnumerable<TItem> Items;
    }
}

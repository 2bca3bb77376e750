/*
 * Converts accumulated deferred-message statistics back into report items holding a count and a
 * server identifier. The base report convertor calls ConvertResultItem once for each statistics
 * result.
 */
using Enterprise.Statistics;
using Enterprise.Statistics.Core;
using Enterprise.Statistics.Reports;
using Enterprise.Statistics.Reports.Model;

namespace BusinessRules.Antispam.ContentReputation.Statistics
{
    public sealed class AntispamDeferredStatisticsConvertor : GenericReportStatisticsDataConvertor<GenericReportStatisticsData<AntispamDeferredStatisticsDataItem>, AntispamDeferredStatisticsDataItem>
    {
        protected override AntispamDeferredStatisticsDataItem ConvertResultItem(Enterprise.Statistics.Core.StatisticsData statisticsData)
        {
            var statisticsDataItem = new AntispamDeferredStatisticsDataItem();

            // The count is taken from the number of accumulated objects rather than from a stored
            // Count field.
            statisticsDataItem.Count = statisticsData.AccumulatedObjectsCount();
            // The stored value is looked up by the property name derived from the ServerIdentifier
            // expression, so renaming that property also changes the lookup key.
            statisticsDataItem.ServerIdentifier = statisticsData.StringValue(GetResultItemPropertyName(data => data.ServerIdentifier));

            return statisticsDataItem;
        }
    }
}

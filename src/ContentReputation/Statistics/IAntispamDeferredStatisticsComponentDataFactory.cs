/*
 * Creates a new deferred-message statistics data object from no input.
 */
namespace BusinessRules.Antispam.ContentReputation.Statistics
{
    public interface IAntispamDeferredStatisticsComponentDataFactory
    {
        AntispamDeferredStatisticsComponentData CreateAntispamDeferredStatisticsComponentData();
    }
}

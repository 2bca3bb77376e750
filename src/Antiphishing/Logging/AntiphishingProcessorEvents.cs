/*
 * Event identifiers for the antiphishing processor's logger, covering processing outcomes and each
 * kind of detection.
 */
namespace BusinessRules.Antispam.Antiphishing.Logging
{
    public enum AntiphishingProcessorEvents
    {
        MessageProcessingStarted,
        MessageProcessingSucceeded,
        MessageProcessingFailed,
        PhishingDetectedByDatabase,
        PhishingDetectedByKsn,
        PhishingDetectedByHeuristic,
        PhishingSilentDetect
    }
}

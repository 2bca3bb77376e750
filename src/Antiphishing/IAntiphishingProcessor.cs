/*
 * Contract for running one antispam processor task through antiphishing.
 */
namespace BusinessRules.Antispam.Antiphishing
{
    public interface IAntiphishingProcessor
    {
        void ProcessTask(AntispamProcessorTask task);
    }
}

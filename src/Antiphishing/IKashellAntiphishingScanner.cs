using System;
using InterceptorContext;
using InterceptorContext.MessageProperties;

namespace BusinessRules.Antispam.Antiphishing
{
    /// <summary>
    /// The URL check and the heuristic check of a message that the product's other parts ask for.
    /// </summary>
    public interface IKashellAntiphishingScanner
    {
        ProcessResult ScanUrlWithWmufCheckerOnly(string url);

        ProcessResult ScanWithHeuristics(AntispamTransportMessageProperties message, Guid contentId);
    }
}

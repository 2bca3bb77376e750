/*
 * Specialises the shared transport scanning logger for antiphishing by fixing its generic types to
 * antispam transport messages and antiphishing scan results. It adds no behaviour of its own.
 */
using BusinessRules.Scanning;
using BusinessRules.Scanning.AcceptedDomains;
using BusinessRules.Scanning.Logging;
using Enterprise.Common;
using Enterprise.Common.Logging;
using InterceptorContext;

namespace BusinessRules.Antispam.Antiphishing.Logging
{
    /// <summary>
    /// Writes the scan log line of each message that antiphishing checked.
    /// </summary>
    public sealed class AntiphishingTransportScanningLogger : TransportScanningLoggerBase<IAntispamTransportMessage, AntiphishingScanResult, IMessageScanContext<IAntispamTransportMessage, AntiphishingScanResult>>
    {
        /// <summary>
        /// Passes every argument straight to the base. The component gives it the handler name
        /// "Antiphishing", the role "Transport" and the same CSV file that the antispam scanning
        /// logger writes to.
        /// </summary>
        public AntiphishingTransportScanningLogger(
            IComponentLogger<ScanningLoggerEvents> componentLogger,
            string handlerName,
            ICurrentTimeProvider currentTimeProvider,
            ICsvDataLogger<ScanningLoggerMessage> csvFileDataLogger,
            string messageProcessedRole,
            IAcceptedDomainsProvider acceptedDomainsProvider)
            : base(
                componentLogger,
                handlerName,
                currentTimeProvider,
                csvFileDataLogger,
                messageProcessedRole,
                acceptedDomainsProvider)
        {
        }
    }
}

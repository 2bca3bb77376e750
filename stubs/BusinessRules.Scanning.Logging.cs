// Replacement for the product's shared scanning loggers and accepted domains: only the members this
// component calls.
using System;
using System.IO;
using System.Linq;
using BusinessRules.Scanning.AcceptedDomains;
using Enterprise.Common;
using Enterprise.Common.ExtensionAlgorithms;
using Enterprise.Common.Logging;
using InterceptorContext;

namespace BusinessRules.Scanning.Logging
{
    public interface IFilterLogger<TMessage>
    {
        void LogSkipped(string filterName, TMessage message);
    }

    public sealed class FilterLogger<TMessage> : IFilterLogger<TMessage>
    {
        private readonly IComponentLogger _logger;

        public FilterLogger(IComponentLogger logger)
        {
            _logger = logger;
        }

        public void LogSkipped(string filterName, TMessage message) => _logger.WriteInformation($"{filterName} takes the message out of scanning: {message}");
    }

    public enum MessageFilterEvents { ExplicitWhitelistHit, MessageAddressesAreWhiteListed }

    public enum ScanningLoggerEvents { MessageProcessed }

    /// <summary>
    /// One line of the scan log.
    /// </summary>
    public sealed class ScanningLoggerMessage
    {
        public DateTime Time { get; set; }
        public string Handler { get; set; }
        public string Role { get; set; }
        public string MessageId { get; set; }
        public string Sender { get; set; }
        public string Recipients { get; set; }
        public string Direction { get; set; }
        public string Subject { get; set; }
        public string Verdict { get; set; }
        public string DetectionMethod { get; set; }
        public string ScanningType { get; set; }
        public string OverriddenVerdict { get; set; }
        public string ActionPerformed { get; set; }
        public DateTime? BasesIssueDate { get; set; }

        public override string ToString() =>
            $"{Handler} ({Role}): message {MessageId} from {Sender} to {Recipients} ({Direction}), verdict {Verdict}, method {DetectionMethod}, action {ActionPerformed}";
    }

    public interface ICsvDataLogger<TData>
    {
        void Write(TData data);
    }

    /// <summary>
    /// Appends one comma-separated line per record, under a header line of the property names.
    /// </summary>
    public sealed class CsvDataLogger<TData> : ICsvDataLogger<TData>
    {
        private readonly string _path;

        public CsvDataLogger(string path)
        {
            _path = path;
        }

        public void Write(TData data)
        {
            var properties = typeof(TData).GetProperties();
            lock (this)
            {
                if (!File.Exists(_path))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_path)));
                    File.WriteAllText(_path, string.Join(",", properties.Select(property => property.Name)) + Environment.NewLine);
                }

                File.AppendAllText(_path, string.Join(",", properties.Select(property => Quote(property.GetValue(data)))) + Environment.NewLine);
            }
        }

        private static string Quote(object value) => "\"" + (value is DateTime time ? time.ToString("O") : value?.ToString())?.Replace("\"", "\"\"") + "\"";
    }

    public enum ActionPerformedNames { Quarantined }

    /// <summary>
    /// Writes a scan log line for each processed message and reports it as an event.
    /// </summary>
    public abstract class TransportScanningLoggerBase<TMessage, TScanResult, TScanContext>
        where TMessage : IAntispamTransportMessage
        where TScanContext : IMessageScanContext<TMessage, TScanResult>
    {
        private readonly IComponentLogger<ScanningLoggerEvents> _componentLogger;
        private readonly string _handlerName;
        private readonly ICurrentTimeProvider _currentTimeProvider;
        private readonly ICsvDataLogger<ScanningLoggerMessage> _csvFileDataLogger;
        private readonly string _messageProcessedRole;
        private readonly IAcceptedDomainsProvider _acceptedDomainsProvider;

        protected TransportScanningLoggerBase(IComponentLogger<ScanningLoggerEvents> componentLogger, string handlerName, ICurrentTimeProvider currentTimeProvider, ICsvDataLogger<ScanningLoggerMessage> csvFileDataLogger, string messageProcessedRole, IAcceptedDomainsProvider acceptedDomainsProvider)
        {
            _componentLogger = componentLogger;
            _handlerName = handlerName;
            _currentTimeProvider = currentTimeProvider;
            _csvFileDataLogger = csvFileDataLogger;
            _messageProcessedRole = messageProcessedRole;
            _acceptedDomainsProvider = acceptedDomainsProvider;
        }

        public void WriteMessageProcessed(TScanContext scanContext, DateTime? basesIssueDate, string verdict, string detectionMethod, string scanningType, string overriddenVerdict)
        {
            var message = scanContext.Message;
            var recipients = message.GetAllRecipientEmailAddresses();
            var logMessage = new ScanningLoggerMessage
            {
                Time = _currentTimeProvider.GetCurrentUtcTime(),
                Handler = _handlerName,
                Role = _messageProcessedRole,
                MessageId = message.MessageId,
                Sender = message.From,
                Recipients = string.Join(";", recipients),
                Direction = GetDirection(message.From, recipients),
                Subject = message.Subject,
                Verdict = verdict,
                DetectionMethod = detectionMethod,
                ScanningType = scanningType,
                OverriddenVerdict = overriddenVerdict,
                ActionPerformed = GetActionPerformed(scanContext),
                BasesIssueDate = basesIssueDate,
            };

            _csvFileDataLogger.Write(logMessage);
            _componentLogger.Write(logMessage.ToString(), ScanningLoggerEvents.MessageProcessed);
        }

        protected virtual string GetActionPerformed(TScanContext scanningContext) => scanningContext.FilterAction.ToString();

        private string GetDirection(string sender, string[] recipients)
        {
            if (!_acceptedDomainsProvider.IsAddressInternal(sender))
            {
                return "Inbound";
            }

            return recipients.All(_acceptedDomainsProvider.IsAddressInternal) ? "Internal" : "Outbound";
        }
    }
}

namespace BusinessRules.Scanning.AcceptedDomains
{
    public interface IAcceptedDomainsProvider
    {
        bool IsAddressInternal(string address);
    }

    /// <summary>
    /// An address is internal when its domain is one of the accepted domains, which may be masks
    /// such as *.example.com.
    /// </summary>
    public sealed class AcceptedDomainsProvider : IAcceptedDomainsProvider
    {
        private readonly string[] _acceptedDomains;

        public AcceptedDomainsProvider(string[] acceptedDomains)
        {
            _acceptedDomains = acceptedDomains;
        }

        public bool IsAddressInternal(string address)
        {
            var at = address?.LastIndexOf('@') ?? -1;
            var domain = at < 0 ? null : address.Substring(at + 1);
            return domain != null && _acceptedDomains.Any(domain.MatchesMask);
        }
    }
}

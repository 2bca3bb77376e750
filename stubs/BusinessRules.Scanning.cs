// Replacement for the product's shared scanning business rules (the base classes that every scanning
// component builds on): only the members this component calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using BackupServices.ClientFacade;
using BackupServices.ClientFacade.QuarantineBackupMetadata;
using BusinessRules.Scanning.Logging;
using Common.Emailing;
using Common.PerformanceCounters;
using Enterprise.Common;
using Enterprise.Common.ExtensionAlgorithms;
using Enterprise.Common.Kashell;
using Enterprise.Common.Logging;
using Enterprise.Common.Logging.ExecutionContext;
using Enterprise.Common.Logging.Reactive;
using Enterprise.Common.Utilities;
using Enterprise.Configuration.Subsets.Updates;
using Enterprise.ObjectStore;
using Exchange.Scanning.Antispam.Interfaces;
using InterceptorContext;

namespace BusinessRules.Scanning
{
    public interface IMessageScanContext<TMessage, TScanResult>
    {
        TMessage Message { get; }
        TScanResult ScanResult { get; }
        FilterAction FilterAction { get; }
        int GetSpamConfidenceLevel();
    }

    public interface IHandler<T>
    {
        bool CanHandle(T item);
        void Handle(T item);
    }

    public class CoreTask<TMessage>
    {
        protected CoreTask(TMessage message)
        {
            Message = message;
        }

        public TMessage Message { get; }
    }

    /// <summary>
    /// A message on its way through the processors; the last result set is the one returned. Until
    /// one is set, the message passes as clean.
    /// </summary>
    public class ProcessorTask<TMessage> : CoreTask<TMessage>
    {
        private KashellResult _kashellResult = KashellResult.Clean;
        private string _description = string.Empty;

        public ProcessorTask(TMessage message, Guid contentId)
            : base(message)
        {
            ContentId = contentId;
            Action = FilterAction.Pass;
        }

        public Guid ContentId { get; }

        public FilterAction Action { get; private set; }

        protected internal void SetResult(FilterAction filterAction, KashellResult kashellResult, string description)
        {
            Action = filterAction;
            _kashellResult = kashellResult;
            _description = description;
        }

        public ProcessResult GetResult() => new ProcessResult(_kashellResult, Action, _description);
    }

    public sealed class MessageContext<TMessage>
    {
        public TMessage Message { get; set; }

        public Guid ContentId { get; set; }
    }

    public interface IMessageProcessor<TMessage>
    {
        ProcessResult Process(MessageContext<TMessage> context);
    }

    public enum MessageProcessorEvents { MessageProcessed }

    /// <summary>
    /// Runs the processor's own work under the deadlock watcher and keeps the common counters.
    /// </summary>
    public abstract class MessageProcessorBase<TMessage> : IMessageProcessor<TMessage>
    {
        private readonly IDeadlockWatcher _deadlockWatcher;
        private readonly IComponentLogger _logger;
        private readonly IPerformanceCounterRepository _performanceCounterRepository;
        private readonly IReactiveEventPublisher<MessageProcessorEvents> _reactiveEventPublisher;

        protected MessageProcessorBase(IDeadlockWatcher deadlockWatcher, IComponentLogger logger, IPerformanceCounterRepository performanceCounterRepository, IReactiveEventPublisher<MessageProcessorEvents> reactiveEventPublisher)
        {
            _deadlockWatcher = deadlockWatcher;
            _logger = logger;
            _performanceCounterRepository = performanceCounterRepository;
            _reactiveEventPublisher = reactiveEventPublisher;
        }

        public ProcessResult Process(MessageContext<TMessage> context)
        {
            _performanceCounterRepository.ActiveScanningThreads.Increment();
            try
            {
                using (_deadlockWatcher.Watch("processing of message " + context.ContentId))
                {
                    var result = ProcessCore(context);
                    _logger.Write(EventSeverity.Debug, $"Message {context.ContentId} processed: {result}");
                    _reactiveEventPublisher.Publish(MessageProcessorEvents.MessageProcessed, result);
                    return result;
                }
            }
            finally
            {
                _performanceCounterRepository.ActiveScanningThreads.Decrement();
                _performanceCounterRepository.TotalScanned.Increment();
                _performanceCounterRepository.ScansPerSecond.Increment();
            }
        }

        protected abstract ProcessResult ProcessCore(MessageContext<TMessage> context);
    }

    /// <summary>
    /// Lets a message through unscanned when it carries the product's signature header, such as the
    /// product's own notifications.
    /// </summary>
    public sealed class HeaderWithSignatureBasedFilter<TMessage> where TMessage : ITransportMessage
    {
        private readonly string _headerName;
        private readonly string _signature;
        private readonly IComponentLogger _logger;

        public HeaderWithSignatureBasedFilter(string headerName, string signature, IComponentLogger logger)
        {
            _headerName = headerName;
            _signature = signature;
            _logger = logger;
        }

        public bool CanHandle(MessageContext<TMessage> context) =>
            context.Message.OriginalHeaders.Any(header => header.Name.EqualsIgnoreCase(_headerName) && header.Value == _signature);

        public void Handle(MessageContext<TMessage> context) =>
            _logger.WriteInformation($"The message {context.ContentId} carries the signature header {_headerName}; it is not scanned.");
    }

    public enum InterceptorEvents { MessageReceived }

    public interface IMessageProcessingResultLogger
    {
        void LogResult(Guid contentId, ProcessResult result);
    }

    public sealed class MessageProcessingResultLogger : IMessageProcessingResultLogger
    {
        private readonly IComponentLogger _logger;

        public MessageProcessingResultLogger(IComponentLogger logger)
        {
            _logger = logger;
        }

        public void LogResult(Guid contentId, ProcessResult result) => _logger.WriteInformation($"Result for message {contentId}: {result}");
    }

    /// <summary>
    /// Hands the interceptor's message, whose properties are the message itself, to the processor
    /// within the message's execution context.
    /// </summary>
    public abstract class InterceptorProcessorBase<TProperties, TMessage> where TProperties : TMessage
    {
        private readonly IExecutionContextSetter _executionContextSetter;
        private readonly IReactiveEventPublisher<InterceptorEvents> _logger;
        private readonly IMessageProcessor<TMessage> _processor;
        private readonly IMessageProcessingResultLogger _messageProcessingResultLogger;

        protected InterceptorProcessorBase(IExecutionContextSetter executionContextSetter, IReactiveEventPublisher<InterceptorEvents> logger, IMessageProcessor<TMessage> processor, IMessageProcessingResultLogger messageProcessingResultLogger)
        {
            _executionContextSetter = executionContextSetter;
            _logger = logger;
            _processor = processor;
            _messageProcessingResultLogger = messageProcessingResultLogger;
        }

        protected ProcessResult ProcessCore(Guid contentId, TProperties messageProperties)
        {
            using (_executionContextSetter.SetContentId(contentId))
            {
                _logger.Publish(InterceptorEvents.MessageReceived, messageProperties);
                var result = _processor.Process(new MessageContext<TMessage> { Message = messageProperties, ContentId = contentId });
                _messageProcessingResultLogger.LogResult(contentId, result);
                return result;
            }
        }
    }

    /// <summary>
    /// A filter that takes a message out of scanning: it handles the messages that must be skipped,
    /// logs the skip and marks the message.
    /// </summary>
    public abstract class PreprocessFilter<TMessage> : IHandler<TMessage>
    {
        private readonly IFilterLogger<TMessage> _filterLogger;

        protected PreprocessFilter(IFilterLogger<TMessage> filterLogger)
        {
            _filterLogger = filterLogger;
        }

        public bool CanHandle(TMessage message) => MustMessageBeSkipped(message);

        public virtual void Handle(TMessage message)
        {
            _filterLogger.LogSkipped(GetType().Name, message);
            UpdateProperties(message);
        }

        protected abstract bool MustMessageBeSkipped(TMessage message);

        /// <summary>
        /// Marks the skipped message; a filter that adds no mark leaves this as it is.
        /// </summary>
        protected virtual void UpdateProperties(TMessage message)
        {
        }
    }

    /// <summary>
    /// Skips scanning while the bases are outdated.
    /// </summary>
    public abstract class BasesStatusBasedFilter<TMessage> : PreprocessFilter<TMessage>
    {
        protected BasesStatusBasedFilter(IFilterLogger<TMessage> filterLogger, string interceptorStatusHeaderName)
            : base(filterLogger)
        {
            InterceptorStatusHeaderName = interceptorStatusHeaderName;
        }

        protected string InterceptorStatusHeaderName { get; }

        protected override bool MustMessageBeSkipped(TMessage message) => GetUpdateStatus().AreBasesOutdated;

        protected abstract IUpdateStatus GetUpdateStatus();
    }

    /// <summary>
    /// Skips scanning when every recipient is on the recipient whitelist. Entries are compared
    /// without regard to case and may be masks with '*'. A message without recipients is scanned.
    /// </summary>
    public abstract class RecipientAddressBasedFilter<TMessage> : PreprocessFilter<TMessage> where TMessage : ISmtpTransportMessage
    {
        private readonly IComponentLogger _logger;
        private readonly IComponentLogger<MessageFilterEvents> _reactiveTestsLogger;
        private readonly string _interceptorStatusHeaderName;
        private string[] _recipientAddressWhiteList = new string[0];

        protected RecipientAddressBasedFilter(IFilterLogger<TMessage> filterLogger, IComponentLogger logger, IComponentLogger<MessageFilterEvents> reactiveTestsLogger, string interceptorStatusHeaderName)
            : base(filterLogger)
        {
            _logger = logger;
            _reactiveTestsLogger = reactiveTestsLogger;
            _interceptorStatusHeaderName = interceptorStatusHeaderName;
        }

        protected override bool MustMessageBeSkipped(TMessage message)
        {
            if (!AreAllRecipientsWhiteListed(message))
            {
                return false;
            }

            _logger.WriteInformation($"All recipients of the message '{message.Subject}' are whitelisted: {string.Join(", ", message.GetAllRecipientEmailAddresses())}");
            _reactiveTestsLogger.Write(MessageFilterEvents.MessageAddressesAreWhiteListed);
            return true;
        }

        protected virtual bool AreAllRecipientsWhiteListed(TMessage message)
        {
            var whiteList = _recipientAddressWhiteList;
            var recipients = message.GetAllRecipientEmailAddresses();
            return recipients.Length > 0 && recipients.All(recipient => whiteList.Any(recipient.MatchesMask));
        }

        protected override void UpdateProperties(TMessage message) =>
            message.AddHeaders(new MessageHeader { Name = _interceptorStatusHeaderName, Value = InterceptorStatus.SkippedFromScan.TryGet() });

        protected void SetRecipientAddressWhiteList(IEnumerable<string> addresses) => _recipientAddressWhiteList = addresses.ToArray();
    }

    public sealed class FilterActionReactiveLogger
    {
        private readonly IComponentLogger<FilterAction> _logger;

        public FilterActionReactiveLogger(IComponentLogger<FilterAction> logger)
        {
            _logger = logger;
        }

        public void Log(FilterAction filterAction) => _logger.Write(filterAction);
    }

    /// <summary>
    /// Sets the message's spam confidence level to the one that the scan gave.
    /// </summary>
    public sealed class MessageSclModifier<TScanResult>
    {
        public void ModifyMessageScl(IMessageScanContext<IAntispamTransportMessage, TScanResult> messageScanContext) =>
            messageScanContext.Message.SetScl(messageScanContext.GetSpamConfidenceLevel());
    }

    /// <summary>
    /// Keeps a copy of a message, with its metadata beside it, in the backup folder.
    /// </summary>
    public abstract class Backuper
    {
        private static readonly Dictionary<string, VerdictCodes> VerdictCodesByScanStatus = new Dictionary<string, VerdictCodes>
        {
            { nameof(JalsanorStatus.KassSpam), VerdictCodes.Spam },
            { nameof(JalsanorStatus.KassProbableSpam), VerdictCodes.ProbableSpam },
            { nameof(JalsanorStatus.KassFormal), VerdictCodes.Formal },
            { nameof(JalsanorStatus.KassBlacklisted), VerdictCodes.Blacklisted },
            { nameof(JalsanorStatus.KassMassMail), VerdictCodes.MassMail },
            { nameof(VerdictCodes.Phishing), VerdictCodes.Phishing },
        };

        protected Backuper(BackuperParameters parameters)
        {
            Parameters = parameters;
        }

        protected BackuperParameters Parameters { get; }

        /// <summary>
        /// Writes the content as &lt;id&gt;.eml and the metadata as &lt;id&gt;.json.
        /// </summary>
        protected void BackupMessage(IMessage message, string subject, IStoreObject content, Action<MessageBackupMetadata> fillMetadata)
        {
            var metadata = new MessageBackupMetadata();
            fillMetadata(metadata);

            var backupId = Guid.NewGuid().ToString("N");
            Directory.CreateDirectory(Parameters.BackupFolder);
            content.Stream.Position = 0;
            using (var file = File.Create(Path.Combine(Parameters.BackupFolder, backupId + ".eml")))
            {
                content.Stream.CopyTo(file);
            }

            File.WriteAllText(Path.Combine(Parameters.BackupFolder, backupId + ".json"), JsonSerializer.Serialize(new
            {
                metadata.ObjectName,
                Verdict = metadata.Verdict.ToString(),
                Source = metadata.Source.ToString(),
                Type = metadata.Type.ToString(),
                metadata.EngineDatabaseCreationTime,
                BackupTime = Parameters.CurrentTimeProvider.GetCurrentUtcTime(),
                Subject = subject,
                Sender = message.From,
                Recipients = message.GetAllRecipientEmailAddresses(),
            }));

            Parameters.Logger.WriteInformation(CreateLogMessage(subject));
        }

        /// <summary>
        /// A status that no verdict code stands for throws ArgumentException.
        /// </summary>
        protected VerdictCodes ScanStatusToVerdictCode(string scanStatus) =>
            VerdictCodesByScanStatus.TryGetValue(scanStatus, out var verdictCode)
                ? verdictCode
                : throw new ArgumentException("No backup verdict for the scan status " + scanStatus, nameof(scanStatus));

        protected string CreateMessageFileName(string subject)
        {
            var name = new string((subject ?? string.Empty).Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c).ToArray()).Trim();
            return (name.Length == 0 ? "message" : name) + ".eml";
        }

        protected abstract string CreateLogMessage(string messageSubject);
    }

    public sealed class BackuperParameters
    {
        public ICurrentTimeProvider CurrentTimeProvider { get; set; }

        public string BackupFolder { get; set; }

        public IComponentLogger Logger { get; set; }
    }
}

namespace BusinessRules.Scanning.Transport
{
    /// <summary>
    /// Takes over a message whose content never reached the object store: it cannot be scanned, so it
    /// passes with an error result.
    /// </summary>
    public sealed class TransportFallbackProcessor<TMessage>
    {
        private readonly IObjectStore _objectStore;
        private readonly IComponentLogger _logger;

        public TransportFallbackProcessor(IObjectStore objectStore, IComponentLogger logger)
        {
            _objectStore = objectStore;
            _logger = logger;
        }

        public bool CanHandle(ProcessorTask<TMessage> task) => !_objectStore.Contains(task.ContentId);

        public void Handle(ProcessorTask<TMessage> task)
        {
            _logger.Write(EventSeverity.Error, $"The content {task.ContentId} of the message {task.Message} is not in the object store; the message passes unscanned.");
            task.SetResult(FilterAction.Pass, KashellResult.Error, "The message content is not available.");
        }
    }
}

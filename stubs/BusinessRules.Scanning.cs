using System;
using System.Collections.Generic;
using System.IO;

namespace BusinessRules.Scanning
{
    // used by: AntispamTransportScanningLogger.cs, MessageScanContext.cs, OnScanActions/MessageHeadersWriter.cs
    public interface IMessageScanContext<TMessage, TScanResult>
    {
        TMessage Message { get; }
        TScanResult ScanResult { get; }
    }
    // used by: AntispamMessageProcessorCore.cs
    public interface IHandler<T>
    {
        bool CanHandle(T item);
        void Handle(T item);
    }
    // used by: AntispamProcessor.cs
    public class CoreTask<TMessage>
    {
        public TMessage Message;
    }
    // used by: AntispamMessageProcessorCore.cs, AntispamProcessorTask.cs
    public class ProcessorTask<TMessage> : CoreTask<TMessage>
    {
        public ProcessorTask(TMessage message, Guid contentId) { }
        public Guid ContentId;
        public FilterAction Action;
        protected void SetResult(FilterAction filterAction, KashellResult kashellResult, string description) { throw null; }
        public ProcessResult GetResult() { throw null; }
    }
    // used by: AntispamMessageProcessorCore.cs
    public sealed class MessageContext<TMessage>
    {
        public TMessage Message;
        public Guid ContentId;
    }
    // used by: AntispamTransportProcessor.cs
    public interface IMessageProcessor<TMessage> { }
    // used by: AntispamMessageProcessorCore.cs
    public abstract class MessageProcessorBase<TMessage>
    {
        protected MessageProcessorBase(IDeadlockWatcher deadlockWatcher, IComponentLogger logger, IPerformanceCounterRepository performanceCounterRepository, IReactiveEventPublisher<MessageProcessorEvents> reactiveEventPublisher) { }
        protected abstract ProcessResult ProcessCore(MessageContext<TMessage> context);
    }
    // used by: AntispamMessageProcessorCore.cs
    public enum MessageProcessorEvents { }
    // used by: AntispamMessageProcessorCore.cs
    public sealed class HeaderWithSignatureBasedFilter<TMessage>
    {
        public bool CanHandle(MessageContext<TMessage> context) { throw null; }
        public void Handle(MessageContext<TMessage> context) { throw null; }
    }
    // used by: AntispamTransportProcessor.cs
    public abstract class InterceptorProcessorBase<TProperties, TMessage>
    {
        protected InterceptorProcessorBase(IExecutionContextSetter executionContextSetter, IReactiveEventPublisher<InterceptorEvents> logger, IMessageProcessor<TMessage> processor, IMessageProcessingResultLogger messageProcessingResultLogger) { }
        protected ProcessResult ProcessCore(Guid contentId, TProperties messageProperties) { throw null; }
    }
    // used by: AntispamTransportProcessor.cs
    public enum InterceptorEvents { }
    // used by: AntispamTransportProcessor.cs
    public interface IMessageProcessingResultLogger { }
    // used by: PreprocessFilters/IpWhitelistBasedFilter.cs, PreprocessFilters/LicenseBasedFilter.cs, PreprocessFilters/OutboundFilterBase.cs, PreprocessFilters/SenderAddressBasedFilter.cs, PreprocessFilters/SwitchBasedFilter.cs
    public abstract class PreprocessFilter<TMessage>
    {
        protected PreprocessFilter(IFilterLogger<TMessage> filterLogger) { }
        public bool CanHandle(TMessage message) { throw null; }
        public virtual void Handle(TMessage message) { throw null; }
        protected abstract bool MustMessageBeSkipped(TMessage message);
        protected virtual void UpdateProperties(TMessage message) { throw null; }
    }
    // used by: PreprocessFilters/AntispamBasesStatusBasedFilter.cs
    public abstract class BasesStatusBasedFilter<TMessage> : PreprocessFilter<TMessage>
    {
        protected BasesStatusBasedFilter(IFilterLogger<TMessage> filterLogger, string interceptorStatusHeaderName) : base(filterLogger) { }
        protected string InterceptorStatusHeaderName;
        protected override bool MustMessageBeSkipped(TMessage message) { throw null; }
        protected abstract IUpdateStatus GetUpdateStatus();
    }
    // used by: PreprocessFilters/PostmasterFilter.cs, PreprocessFilters/RecipientAddressBasedFilter.cs
    public abstract class RecipientAddressBasedFilter<TMessage> : PreprocessFilter<TMessage>
    {
        protected RecipientAddressBasedFilter(IFilterLogger<TMessage> filterLogger, IComponentLogger logger, IComponentLogger<MessageFilterEvents> reactiveTestsLogger, string interceptorStatusHeaderName) : base(filterLogger) { }
        protected override bool MustMessageBeSkipped(TMessage message) { throw null; }
        protected virtual bool AreAllRecipientsWhiteListed(TMessage message) { throw null; }
        protected void SetRecipientAddressWhiteList(IEnumerable<string> addresses) { throw null; }
    }
    // used by: Antiphishing/AntiphishingProcessor.cs, AntispamProcessor.cs
    public sealed class FilterActionReactiveLogger
    {
        public void Log(FilterAction filterAction) { throw null; }
    }
    // used by: OnScanActions/AntispamMessageSclModifier.cs
    public sealed class MessageSclModifier<TScanResult>
    {
        public void ModifyMessageScl(IMessageScanContext<IAntispamTransportMessage, TScanResult> messageScanContext) { throw null; }
    }
    // used by: OnScanActions/MessageBackuper.cs
    public abstract class Backuper
    {
        protected Backuper(BackuperParameters parameters) { }
        protected BackuperParameters Parameters;
        protected void BackupMessage(IMessage message, string subject, IStoreObject content, Action<BackupServices.ClientFacade.QuarantineBackupMetadata.MessageBackupMetadata> fillMetadata) { throw null; }
        protected BackupServices.ClientFacade.VerdictCodes ScanStatusToVerdictCode(string scanStatus) { throw null; }
        protected string CreateMessageFileName(string subject) { throw null; }
        protected abstract string CreateLogMessage(string messageSubject);
    }
    // used by: OnScanActions/MessageBackuper.cs
    public sealed class BackuperParameters
    {
        public ICurrentTimeProvider CurrentTimeProvider;
    }
}
namespace BusinessRules.Scanning.Transport
{
    // used by: AntispamMessageProcessorCore.cs
    public sealed class TransportFallbackProcessor<TMessage>
    {
        public bool CanHandle(ProcessorTask<TMessage> task) { throw null; }
        public void Handle(ProcessorTask<TMessage> task) { throw null; }
    }
}

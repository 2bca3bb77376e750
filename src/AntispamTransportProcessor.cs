/*
 * Wraps the transport request's property set in message properties and runs the shared interceptor
 * processing on them. It returns the processing result together with a changed-property set built
 * from those same properties.
 */
using BusinessRules.Scanning;
using Enterprise.Common.Logging;
using Enterprise.Common.Logging.ExecutionContext;
using Enterprise.Common.Logging.Reactive;
using InterceptorContext;
using InterceptorContext.Containers;
using InterceptorContext.MessageProperties;

namespace BusinessRules.Antispam
{
    /// <summary>
    /// Обработчик сообщений транспортного перехватчика, который осуществляет проверку антиспамом.
    /// </summary>
    public sealed class AntispamTransportProcessor : InterceptorProcessorBase<AntispamTransportMessageProperties, IAntispamTransportMessage>, IAntispamTransportProcessor
    {
        public AntispamTransportProcessor(
            IMessageProcessor<IAntispamTransportMessage> processor,
            IReactiveEventPublisher<InterceptorEvents> logger,
            IExecutionContextSetter executionContextSetter,
            IMessageProcessingResultLogger messageProcessingResultLogger)
            : base(executionContextSetter, logger, processor, messageProcessingResultLogger)
        {
        }

        /// <summary>
        /// Обработка сообщения
        /// </summary>
        /// <param name="processorRequest">Обрабатываемое сообщение</param>
        public AntispamTransportProcessorResult Process(AntispamTransportProcessorRequest processorRequest)
        {
            var messageProperties = new AntispamTransportMessageProperties(processorRequest.PropertySet);
            // ProcessCore comes from InterceptorProcessorBase, which received the message
            // processor in the constructor.
            var processResult = ProcessCore(processorRequest.ContentId, messageProperties);
            // Built only after processing, from the same properties object, so it reflects the
            // properties as processing left them.
            var changedPropertySet = new AntispamTransportMessageChangedPropertySet(messageProperties);

            return new AntispamTransportProcessorResult(processResult, changedPropertySet);
        }
    }
}

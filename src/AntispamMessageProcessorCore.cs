/*
 * Runs each message through a chain of stages and stops at the first one that takes it. The order
 * is: the signature-based filter and the common preprocess filters, then the fallback processor,
 * then the antispam filters or antispam engine, then the antiphishing filters or engine. One
 * AntispamProcessorTask per message carries the verdict and flags between the later stages. The
 * MessageScanned callback gets a merged result only for messages that reach the scanning stages.
 * Exceptions passed to the handler in ProcessCore are logged with the message's details and become
 * ProcessResult.Failed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using BusinessRules.Antispam.Antiphishing;
using BusinessRules.Antispam.PreprocessFilters;
using BusinessRules.Antispam.Statistics;
using BusinessRules.Scanning;
using BusinessRules.Scanning.Transport;
using Common.PerformanceCounters;
using Enterprise.Common;
using Enterprise.Common.Localizing;
using Enterprise.Common.Logging;
using Enterprise.Common.Logging.Reactive;
using InterceptorContext;

namespace BusinessRules.Antispam
{
	/// <summary>
	/// Антиспам для обработки сообщений.
	/// </summary>
	public sealed class AntispamMessageProcessorCore : MessageProcessorBase<IAntispamTransportMessage>
	{
		/// <summary>
		/// Конструктор.
		/// </summary>
		public AntispamMessageProcessorCore(
			TransportFallbackProcessor<IAntispamTransportMessage> fallbackProcessor,
			AntispamProcessor antispamProcessor,
			IAntiphishingProcessor antiphishingProcessor,
			HeaderWithSignatureBasedFilter<IAntispamTransportMessage> signatureBasedFilter,
			IAntispamPreprocessFilter[] commonFilters,
			IHandler<IAntispamTransportMessage>[] antispamFilters,
			IHandler<IAntispamTransportMessage>[] antiphishingFilters,
			IComponentLogger logger,
			IReactiveEventPublisher<MessageProcessorEvents> reactiveTestsMessageProcessorLogger,
			IDeadlockWatcher deadlockWatcher,
			IResourceProvider resourceProvider,
			long emptyLoopCyclesCount,
			IPerformanceCounterRepository performanceCounterRepository)
			: base(deadlockWatcher, logger, performanceCounterRepository, reactiveTestsMessageProcessorLogger)
		{
			_fallbackProcessor = fallbackProcessor;
			_antispamProcessor = antispamProcessor;
			_antiphishingProcessor = antiphishingProcessor;
			_signatureBasedFilter = signatureBasedFilter;
			_commonFilters = commonFilters;
			_antispamFilters = antispamFilters;
			_antiphishingFilters = antiphishingFilters;
			_logger = logger;
			_resourceProvider = resourceProvider;
			// Number of iterations RunEmptyLoop spins before each message; zero or a negative
			// value skips the loop.
			_emptyLoopCyclesCount = emptyLoopCyclesCount;
		}

		/// <summary>
		/// обработка сообщения.
		/// </summary>
		/// <param name="context">Обрабатываемое сообщение</param>
		/// <returns>Результат обработки</returns>
		protected override ProcessResult ProcessCore(MessageContext<IAntispamTransportMessage> context)
		{
			RunEmptyLoop();
			return ExceptionHandling.CriticalExceptionSafeHandle(
				() => ProcessImplementation(context),
				exception => 
				{
					_logger.Write(EventSeverity.Error, CreateLogMessage(context.Message, exception));
					return ProcessResult.Failed;
				});
		}

		/// <summary>
		/// Called once for each message that reaches the scanning stages; it defaults to a no-op,
		/// so it may be left unassigned. A handler's exception goes through the same guard in
		/// ProcessCore.
		/// </summary>
		public Action<AntispamCompositeScanContext> MessageScanned { get; set; } = Actions.DoNothing;

		/// <summary>
		/// NoOptimization keeps the JIT from removing the loop, whose body is empty.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoOptimization)]
		private void RunEmptyLoop()
		{
			for (var i = 0L; i < _emptyLoopCyclesCount; i++)
			{}
		}

		private ProcessResult ProcessImplementation(MessageContext<IAntispamTransportMessage> context)
		{
			// A message taken by the signature filter or by any common filter gets
			// ProcessResult.Default, with no task created and no MessageScanned call.
			var wasHandled = TryCommonFilters(context);

			if (wasHandled)
			{
				return ProcessResult.Default;
			}

			var processorTask = new AntispamProcessorTask(context.Message, context.ContentId);

			// The task's result after the fallback processor handles it is returned without
			// running either scanner or MessageScanned.
			wasHandled = HandleFallbackProcessor(processorTask);

			if (wasHandled)
			{
				return processorTask.GetResult();
			}

			// True only when no antispam filter took the message and the engine then left an
			// action other than Continue; if a filter takes it, && skips the engine and this stays
			// false.
			var wasAntispamScanMade =
				!AnyAntispamFilterHandledMessage(processorTask.Message)
				&& HandleAntispamProcessor(processorTask)
				;

			// Read before antiphishing runs, because SetAntiphishingResult overwrites
			// VerdictForStatistics on the same task.
			var verdictFromAntispam = processorTask.VerdictForStatistics;
			// Stays NOT_DETECTED when antiphishing is skipped, so CreateScanContext then keeps the
			// antispam verdict.
			var verdictFromAntiphishing = AntispamVerdictForStatistics.JALSANOR_STATUS_NOT_DETECTED;

			// Не запускать антифишинг, если для данного сообщения уже есть результат проверки антиспамом
			if (!wasAntispamScanMade && !AnyAntiphishingFilterHandledMessage(processorTask.Message))
			{
				HandleAntiphishingProcessor(processorTask);

				verdictFromAntiphishing = processorTask.VerdictForStatistics;
			}

			// Called after both scanning stages, whether or not either one ran.
			MessageScanned(CreateScanContext(processorTask, verdictFromAntispam, verdictFromAntiphishing));

			return processorTask.GetResult();
		}

		private bool TrySignatureBasedFilter(MessageContext<IAntispamTransportMessage> context)
		{
			if (_signatureBasedFilter.CanHandle(context))
			{
				_signatureBasedFilter.Handle(context);

				return true;
			}

			return false;
		}

		private bool AnyAntispamFilterHandledMessage(IAntispamTransportMessage message) =>
			AnyFilterConditionSatisfies(message, _antispamFilters);

		private static AntispamCompositeScanContext CreateScanContext(
			AntispamProcessorTask processorTask,
			AntispamVerdictForStatistics verdictFromAntispam,
			AntispamVerdictForStatistics verdictFromAntiphishing)
		{
			// The antiphishing verdict replaces the antispam one only when it is PHISHING; for
			// example, antiphishing NOT_DETECTED leaves the antispam verdict in place. The flags
			// come straight from the task.
			var isPhishingDetectedByCytazo = verdictFromAntiphishing == AntispamVerdictForStatistics.PHISHING;

			var verdictForStatistics = isPhishingDetectedByCytazo ? verdictFromAntiphishing : verdictFromAntispam;

			return new AntispamCompositeScanContext(
				processorTask.Message,
				verdictForStatistics, 
				processorTask.IsQuarantineSuggested,
				processorTask.IsSpamDetectedByCytazo,
				processorTask.IsPhishingDetectedByCytazo);
		}

		/// <summary>
		/// Calls Handle only when CanHandle is true, and that answer decides whether processing
		/// stops here.
		/// </summary>
		private bool HandleFallbackProcessor(ProcessorTask<IAntispamTransportMessage> processorTask)
		{
			var wasHandled = _fallbackProcessor.CanHandle(processorTask);

			if (wasHandled)
			{
				_fallbackProcessor.Handle(processorTask);
			}

			return wasHandled;
		}

		private bool HandleAntispamProcessor(AntispamProcessorTask processorTask)
		{
			_antispamProcessor.ProcessTask(processorTask);

			// Continue means the engine left the message for later stages, so antiphishing may
			// still run.
			return processorTask.Action != FilterAction.Continue;
		}

		private void HandleAntiphishingProcessor(AntispamProcessorTask processorTask)
		{
			_antiphishingProcessor.ProcessTask(processorTask);
		}

		/// <summary>
		/// || stops at the signature filter when it takes the message, so the common filters are
		/// then not tried.
		/// </summary>
		private bool TryCommonFilters(MessageContext<IAntispamTransportMessage> context) =>
			TrySignatureBasedFilter(context) || AnyFilterConditionSatisfies(context.Message, _commonFilters);

		private bool AnyAntiphishingFilterHandledMessage(IAntispamTransportMessage message) =>
			AnyFilterConditionSatisfies(message, _antiphishingFilters);

		/// <summary>
		/// Any stops at the first filter whose CanHandle is true and runs only that filter's
		/// Handle, so array order sets priority; an empty array yields false.
		/// </summary>
		private static bool AnyFilterConditionSatisfies(IAntispamTransportMessage antispamMessage, IEnumerable<IHandler<IAntispamTransportMessage>> filters) =>
			filters.Any(filter => TryFilter(filter, antispamMessage));

		private static bool TryFilter(IHandler<IAntispamTransportMessage> handler, IAntispamTransportMessage message)
		{
			if (handler.CanHandle(message))
			{
				handler.Handle(message);
				return true;
			}

			return false;
		}

		private string CreateLogMessage(IMessage message, Exception exception)
		{
			var submitTime = message.SubmitTime.ToString("yyyy-MM-dd HH:mm:ss.fff");
			return _resourceProvider.GetString_Service_BusinessRules_Antispam_ProcessException(
				exception.ToString(),
				message.From,
				message.Subject,
				submitTime,
				message.To);
		}

		private readonly TransportFallbackProcessor<IAntispamTransportMessage> _fallbackProcessor;
		private readonly AntispamProcessor _antispamProcessor;
		private readonly IAntiphishingProcessor _antiphishingProcessor;
		private readonly HeaderWithSignatureBasedFilter<IAntispamTransportMessage> _signatureBasedFilter;
		private readonly IAntispamPreprocessFilter[] _commonFilters;
		private readonly IHandler<IAntispamTransportMessage>[] _antispamFilters;
		private readonly IHandler<IAntispamTransportMessage>[] _antiphishingFilters;
		private readonly IComponentLogger _logger;
		private readonly IResourceProvider _resourceProvider;
		private readonly long _emptyLoopCyclesCount;
	}
}

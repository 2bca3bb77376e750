/*
 * Builds the component's whole object graph from a JSON settings file and a data folder.
 * Configuration subsets are loaded into the configuration provider and other parts, and pushed
 * again whenever a subset is updated. The constructor's order matters: settings come before
 * filters, filters before the transport processor, and on-scan actions are subscribed before any
 * message can flow. A message enters through TransportProcessor, which wraps a processor core
 * holding the common, antispam and antiphishing filters and both processors. Each scan raises
 * events that fan out to the on-scan actions, the content reputation service and the outbound
 * detects log writer.
 */
using System;
using System.Globalization;
using System.IO;
using BusinessRules.Antispam.AddressMatching;
using BusinessRules.Antispam.Antiphishing;
using BusinessRules.Antispam.Antiphishing.Logging;
using BusinessRules.Antispam.Antiphishing.PreprocessFilters;
using BusinessRules.Antispam.ContentReputation;
using BusinessRules.Antispam.ContentReputation.Statistics;
using BusinessRules.Antispam.Logging;
using BusinessRules.Antispam.OnScanActions;
using BusinessRules.Antispam.PreprocessFilters;
using BusinessRules.Antispam.PreprocessFilters.SenderIpFilter;
using BusinessRules.Antispam.Statistics;
using BusinessRules.Scanning;
using BusinessRules.Scanning.AcceptedDomains;
using BusinessRules.Scanning.Logging;
using BusinessRules.Scanning.Transport;
using Common.Dashboard;
using Common.PerformanceCounters;
using Common.UserScanExclusion;
using Configuration.SecurityForExchange.Antispam.BusinessRules;
using Configuration.SecurityForExchange.Antispam.Engine;
using Configuration.SecurityForExchange.Ksn;
using Configuration.SecurityForExchange.Notifications;
using Configuration.SecurityForExchange.Updates;
using Configuration.Subsets.SecurityForExchange.Antispam;
using Enterprise.Antiphishing.Interfaces;
using Enterprise.Common;
using Enterprise.Common.Licensing;
using Enterprise.Common.Localizing;
using Enterprise.Common.Logging;
using Enterprise.Common.Logging.ExecutionContext;
using Enterprise.Common.Right.GroupExpansion;
using Enterprise.Common.Scanning;
using Enterprise.Common.Threading;
using Enterprise.Configuration;
using Enterprise.Licensing;
using Enterprise.ObjectStore;
using Enterprise.Notifications.Transformation;
using Enterprise.Scanning.Antispam;
using Enterprise.Statistics;
using Enterprise.Statistics.Schema;
using Enterprise.Updater.Tasks;
using Enterprise.Updater.Tasks.UpdaterTransactions;
using Exchange.Scanning.Antispam.Interfaces;
using InterceptorContext;
using InterceptorContext.ContentReputation;

namespace BusinessRules.Antispam
{
	/// <summary>
	/// The component's start: builds every part from the settings file and a data folder, joins
	/// them as the product runs them, and hands the hosts their entry points. Every message meets
	/// the licence check first.
	/// </summary>
	public sealed class AntispamComponent : IDisposable
	{
		/// <summary>
		/// Capacity of deferred messages, handed to the quarantine registry as its first argument.
		/// </summary>
		private const uint MaximumDeferredMessagesCount = 10000;

		/// <summary>
		/// Handed to the quarantine registry together with RegistryClearingInterval.
		/// </summary>
		private static readonly TimeSpan DeferredMessageMaximumAge = TimeSpan.FromHours(2);
		private static readonly TimeSpan RegistryClearingInterval = TimeSpan.FromMinutes(1);
		/// <summary>
		/// Given to the DeadlockWatcher of every processor core that CreateTransportProcessor
		/// builds.
		/// </summary>
		private static readonly TimeSpan DeadlockTimeout = TimeSpan.FromMinutes(5);

		/// <summary>
		/// Read from the executable's folder, not from the data folder.
		/// </summary>
		private readonly ResourceProvider _resourceProvider = new ResourceProvider(Path.Combine(AppContext.BaseDirectory, "Strings.txt"));
		private readonly CurrentTimeProvider _currentTimeProvider = new CurrentTimeProvider();
		/// <summary>
		/// One log file shared by every ComponentLogger built here; the name passed to each logger
		/// tells their lines apart.
		/// </summary>
		private readonly LogFile _logFile;
		private readonly ComponentLogger _logger;
		/// <summary>
		/// The fallback processor and the signature filter are built once and shared by every
		/// processor core that CreateTransportProcessor builds.
		/// </summary>
		private readonly TransportFallbackProcessor<IAntispamTransportMessage> _fallbackProcessor;
		private readonly HeaderWithSignatureBasedFilter<IAntispamTransportMessage> _signatureBasedFilter;
		private readonly ContentReputationService _contentReputationService;
		private readonly OutboundMailDetectsLogWriter _outboundMailDetectsLogWriter;
		private readonly AntiphishingKsnTimeoutApplier _ksnTimeoutApplier;
		private readonly string _dataFolder;
		private readonly NewHeaderNames _headerNames;
		private readonly ContentReputationQuarantineRegistry _quarantineRegistry;
		private readonly AntispamProcessor _antispamProcessor;
		private readonly AntiphishingProcessor _antiphishingProcessor;
		/// <summary>
		/// Not readonly because CreateFilters assigns these arrays, not the constructor. They must
		/// be set before CreateTransportProcessor runs, which passes them into the core.
		/// </summary>
		private IHandler<IAntispamTransportMessage>[] _antispamFilters;
		private IHandler<IAntispamTransportMessage>[] _antiphishingFilters;

		/// <summary>
		/// Everything is built eagerly. The data folder receives the logs, the object store,
		/// message backups and the bases backup.
		/// </summary>
		public AntispamComponent(string settingsFile, string dataFolder)
		{
			_dataFolder = dataFolder;
			// The engines always read bases from the executable's folder. Only the smoke tester
			// and the backuper take a folder of their own.
			var basesFolder = Path.Combine(AppContext.BaseDirectory, "bases");
			_logFile = new LogFile(Path.Combine(dataFolder, "logs", "antispam.log"));
			_logger = new ComponentLogger(_logFile, "Antispam");

			// Must exist before any Apply call, since Apply loads subsets from it and subscribes
			// to its update events.
			Configuration = new JsonConfigurationManager(settingsFile);
			var settings = Configuration.Load<AntispamComponentSettings>();
			ObjectStore = new FileObjectStore(Path.Combine(dataFolder, "objects"));
			// Shared by the feature functionality checker and the licence filter.
			var licensingStatusProvider = new LicensingStatusProviderStandIn();
			var acceptedDomainsProvider = new AcceptedDomainsProvider(settings.AcceptedDomains);
			var subnetMaskParser = new SubnetMaskParser();

			// Must be assigned before PushSettings, whose callbacks set its properties, and before
			// CreateFilters and the address checkers, which read it.
			ConfigurationProvider = new AntispamConfigurationProvider(
				Configuration,
				typeof(AntispamComponent).Assembly.GetName().Version,
				new ProductFeaturesFunctionalityChecker(licensingStatusProvider),
				settings.IsSilentOutboundAntispamDetectionEnabled);
			var contentReputationSwitcher = new ContentReputationSwitcher();
			// Pushes every subset now and subscribes for updates. The directory is used only to
			// expand whitelist groups into recipient lists.
			PushSettings(contentReputationSwitcher, new DirectoryStandIn(settings.DirectoryGroups, new ComponentLogger(_logFile, "Directory")));

			// Must be set before CreateFilters, which reads InterceptorStatus as the status header
			// name for every filter.
			_headerNames = new NewHeaderNames
			{
				Version = "X-KSE-Antispam-Version",
				Status = "X-KSE-Antispam-Status",
				Method = "X-KSE-Antispam-Method",
				Rate = "X-KSE-Antispam-Rate",
				Info = "X-KSE-Antispam-Info",
				InterceptorStatus = "X-KSE-Antispam-InterceptorStatus",
				OutboundInterceptorStatus = "X-KSE-Antispam-OutboundInterceptorStatus"
			};

			// Must exist before CreateFilters, whose statistics sink lambda returns it.
			Statistics = new StatisticsStore(_currentTimeProvider);
			var statisticsComponentDataFactory = new AntispamStatisticsComponentDataFactory(settings.ServerName);
			var statisticsWriter = new AntispamStatisticsWriter(Statistics, statisticsComponentDataFactory, new AntispamDeferredStatisticsComponentDataFactory(settings.ServerName));

			// Fills CommonFilters, _antispamFilters and _antiphishingFilters. The whitelist and
			// blacklist matchers built inside subscribe to configuration change events from now
			// on.
			CreateFilters(licensingStatusProvider, acceptedDomainsProvider, subnetMaskParser, statisticsComponentDataFactory);

			PerformanceCounters = new PerformanceCounterRepository<JalsanorStatus>(AntispamPerformanceCounterSet.Instance);
			var filterActionReactiveLogger = new FilterActionReactiveLogger(new ComponentLogger<FilterAction>(_logFile, "FilterAction"));
			// A single CSV scan log shared by the antispam and antiphishing scanning loggers.
			var scanningLogFile = new CsvDataLogger<ScanningLoggerMessage>(Path.Combine(dataFolder, "logs", "scans.csv"));

			var antispamScanningLogger = new AntispamTransportScanningLogger(new ComponentLogger<ScanningLoggerEvents>(_logFile, "AntispamScanLog"), "Antispam",
				_currentTimeProvider, scanningLogFile, "Transport", acceptedDomainsProvider);
			// Keeps the antispam scanning logger's content reputation settings current; the
			// antiphishing logger gets no such subset.
			Apply<IContentReputationSettings>(subset => antispamScanningLogger.ContentReputationSettings = subset);

			// The sender blacklist and both mass-mail whitelist checkers are created here and live
			// as long as this processor. Each reloads its lists on its own configuration event.
			_antispamProcessor = new AntispamProcessor(
				new StandInAntispamScanner(ObjectStore, basesFolder),
				new SenderBlacklistChecker(ConfigurationProvider, subnetMaskParser),
				new AntispamMassMailAfterScanProcessor(_resourceProvider, new MassMailSenderWhitelistChecker(ConfigurationProvider), new MassMailRecipientsWhitelistChecker(ConfigurationProvider), _logger),
				ConfigurationProvider,
				antispamScanningLogger,
				PerformanceCounters,
				ObjectStore,
				_logger,
				_resourceProvider,
				filterActionReactiveLogger,
				contentReputationSwitcher);

			// The same checker instance goes to the antiphishing processor, the engine status
			// provider and the KSN timeout applier, so a timeout change reaches the checker that
			// scans messages.
			AntiphishingMailChecker = new StandInAntiphishingMailChecker(basesFolder);
			_antiphishingProcessor = new AntiphishingProcessor(
				ObjectStore,
				AntiphishingMailChecker,
				new MimeKitMimeParser(ObjectStore),
				ConfigurationProvider,
				new ComponentLogger(_logFile, "Antiphishing"),
				new AntiphishingTransportScanningLogger(new ComponentLogger<ScanningLoggerEvents>(_logFile, "AntiphishingScanLog"), "Antiphishing",
					_currentTimeProvider, scanningLogFile, "Transport", acceptedDomainsProvider),
				new ComponentLogger<AntiphishingProcessorEvents>(_logFile, "Antiphishing"),
				filterActionReactiveLogger);

			// Needs both processors built, because it subscribes to their MessageScanned events.
			SubscribeOnScanActions();

			// The registry owns a delayed job executer and is the only part that Dispose releases.
			_quarantineRegistry = new ContentReputationQuarantineRegistry(MaximumDeferredMessagesCount,
				new ComponentLogger<ContentReputationQuarantineRegistryEvents>(_logFile, "ContentReputation"),
				_currentTimeProvider, new DelayedJobExecuter(), DeferredMessageMaximumAge, RegistryClearingInterval);
			// The service shares the switcher that PushSettings keeps updated with the KSN and
			// content reputation subsets.
			_contentReputationService = new ContentReputationService(_quarantineRegistry, statisticsWriter, contentReputationSwitcher);
			ContentReputationStatisticsProvider = new ContentReputationStatisticsProvider(_quarantineRegistry, Statistics, _currentTimeProvider,
				settings.ServerName, new StatisticsSchema(typeof(AntispamDeferredStatisticsComponentData)));
			_outboundMailDetectsLogWriter = new OutboundMailDetectsLogWriter(
				new Kse.Ksc.Integration.Interfaces.SecurityCenterEventsNotifierStandIn(new LogFile(Path.Combine(dataFolder, "logs", "security-center.log"))),
				new ComponentLogger<AntispamOutboundMailEvents>(_logFile, "OutboundMail"),
				_resourceProvider,
				settings.ServerName,
				settings.IsSilentOutboundAntispamDetectionEnabled);

			_fallbackProcessor = new TransportFallbackProcessor<IAntispamTransportMessage>(ObjectStore, _logger);
			_signatureBasedFilter = new HeaderWithSignatureBasedFilter<IAntispamTransportMessage>(settings.SignatureHeaderName, settings.SignatureHeaderValue, _logger);
			// Built last among the processors, because the core subscribes
			// _contentReputationService and _outboundMailDetectsLogWriter and uses all the filter
			// arrays.
			TransportProcessor = CreateTransportProcessor(CommonFilters);

			EngineStatusProvider = new AntiphishingMailCheckerStatusProvider(AntiphishingMailChecker, ObjectStore, new ComponentLogger(_logFile, "SupportInformation"));
			// Kept for the component's lifetime: it applies the KSN timeout again on every update of
			// the advanced settings.
			_ksnTimeoutApplier = new AntiphishingKsnTimeoutApplier(Configuration, Configuration, AntiphishingMailChecker);
		}

		/// <summary>
		/// Where the transport interceptor stores each message before it asks about it.
		/// </summary>
		public IObjectStore ObjectStore { get; }

		/// <summary>
		/// The transport interceptor's entry point.
		/// </summary>
		public IAntispamTransportProcessor TransportProcessor { get; }

		/// <summary>
		/// The SMTP interceptor asks it about a deferred message.
		/// </summary>
		public IContentReputationService ContentReputationService => _contentReputationService;

		/// <summary>
		/// The URL check and the heuristic check of a message.
		/// </summary>
		public IKashellAntiphishingScanner AntiphishingScanner => _antiphishingProcessor;

		/// <summary>
		/// Reads the quarantine registry and the statistics store to report deferred message
		/// counts.
		/// </summary>
		public IContentReputationStatisticsProvider ContentReputationStatisticsProvider { get; }

		/// <summary>
		/// The antiphishing engine's self-test.
		/// </summary>
		public IEngineStatusProvider EngineStatusProvider { get; }

		/// <summary>
		/// The JSON settings source that every Apply loads from and subscribes to.
		/// </summary>
		internal JsonConfigurationManager Configuration { get; }

		/// <summary>
		/// Holds the current subsets; filters, checkers and processors read settings from it.
		/// </summary>
		internal AntispamConfigurationProvider ConfigurationProvider { get; }

		internal StatisticsStore Statistics { get; }

		/// <summary>
		/// Counters shared by the antispam processor and each processor core.
		/// </summary>
		internal PerformanceCounterRepository<JalsanorStatus> PerformanceCounters { get; }

		internal StandInAntiphishingMailChecker AntiphishingMailChecker { get; }

		/// <summary>
		/// The filters that every message goes through, the licence check first.
		/// </summary>
		internal IAntispamPreprocessFilter[] CommonFilters { get; private set; }

		/// <summary>
		/// The updater's check of freshly updated bases in the given folder.
		/// </summary>
		public IBasesSmokeTester CreateBasesSmokeTester(string basesFolder) => new AntispamCompilationArtifactsCheckingBasesSmokeTester(basesFolder);

		/// <summary>
		/// The updater's backup of the bases in the given folder, taken before an update into the
		/// data folder's bases-backup folder.
		/// </summary>
		public BasesBackuper CreateBasesBackuper(string basesFolder) =>
			new AntispamBasesBackuper(new BasesBackuperArguments(basesFolder, Path.Combine(_dataFolder, "bases-backup")));

		/// <summary>
		/// Only the quarantine registry is disposed. The configuration subscriptions and other
		/// parts stay attached to their sources.
		/// </summary>
		public void Dispose()
		{
			_quarantineRegistry.Dispose();
		}

		/// <summary>
		/// Builds the transport processor over the given common filters and the component's other
		/// parts.
		/// </summary>
		internal AntispamTransportProcessor CreateTransportProcessor(IAntispamPreprocessFilter[] commonFilters)
		{
			// Each call builds a new core over the shared processors, fallback processor,
			// signature filter and filter arrays.
			var processorCore = new AntispamMessageProcessorCore(
				_fallbackProcessor,
				_antispamProcessor,
				_antiphishingProcessor,
				_signatureBasedFilter,
				commonFilters,
				_antispamFilters,
				_antiphishingFilters,
				_logger,
				new ComponentLogger<MessageProcessorEvents>(_logFile, "MessageProcessor"),
				new DeadlockWatcher(DeadlockTimeout, _logger),
				_resourceProvider,
				0,
				PerformanceCounters);
			// Content reputation handles each scanned message before the outbound log writer.
			// Every call to this method adds this pair of handlers to the new core.
			processorCore.MessageScanned += _contentReputationService.OnMessageScanned;
			processorCore.MessageScanned += _outboundMailDetectsLogWriter.OnMessageScanned;

			return new AntispamTransportProcessor(
				processorCore,
				new ComponentLogger<InterceptorEvents>(_logFile, "TransportInterceptor"),
				new ExecutionContextSetter(),
				new MessageProcessingResultLogger(_logger));
		}

		/// <summary>
		/// Pushes each subset into the parts that read it, now and again whenever it is updated.
		/// </summary>
		private void PushSettings(ContentReputationSwitcher contentReputationSwitcher, IGroupExpander groupExpander)
		{
			// Each Apply pushes the current subset at once and again on every update of that
			// subset type.
			Apply<IAntispamPerformanceSettings3>(subset => ConfigurationProvider.PerformanceSettings = subset);
			Apply<IAntispamGeneralSettings>(subset => ConfigurationProvider.GeneralSettings = subset);
			Apply<IAntispamAdvancedSettings2>(subset => ConfigurationProvider.AdvancedSettings = subset);
			Apply<IMoebiusSettings>(subset => ConfigurationProvider.MoebiusSettings = subset);
			Apply<IAntispamDnsBlacklistSettings>(subset => ConfigurationProvider.DnsBlacklistSettings = subset);
			Apply<IAntispamSpamUrlRealtimeBlocklistSettings>(subset => ConfigurationProvider.SpamUrlRealtimeBlocklistSettings = subset);
			Apply<IAntispamActionSettings2>(subset => ConfigurationProvider.ActionSettings = subset);
			Apply<IAntiphishingSettings2>(subset => ConfigurationProvider.AntiphishingSettings = subset);
			Apply<IAntispamBlacklistSettings2>(subset => ConfigurationProvider.AntispamBlacklistSettings = subset);
			Apply<IAntispamUpdateStatusSubset>(subset => ConfigurationProvider.UpdateStatus = subset);
			// One assignment chain gives the KSN subset to both the provider and the switcher, so
			// they never hold different values.
			Apply<IKsnCloudSettingsSubset4>(subset => ConfigurationProvider.KsnCloudSettingsSubset = contentReputationSwitcher.KsnCloudSettingsSubset = subset);
			Apply<IContentReputationSettings>(subset => contentReputationSwitcher.ContentReputationSettings = subset);

			// The recipient lists are the whitelist's recipient users and groups, with the groups
			// expanded through the directory; they are built again whenever the whitelist changes.
			var whitelistHolder = new SubsetHolder<IAntispamWhitelistSettings2>();
			// The holder is shared by both providers through these arguments, so setting its Value
			// is what each expansion reads.
			var arguments = new GroupExpandedUserScanExclusionsProviderArguments<IAntispamWhitelistSettings2>
			{
				UserScanExclusionSubsetHolder = whitelistHolder,
				GroupExpander = groupExpander
			};
			// Both providers expand groups through the directory passed in as groupExpander.
			var receiversWhitelistProvider = new GroupExpandedAntispamReceiversWhitelistSubsetProvider(arguments);
			var massMailReceiversWhitelistProvider = new GroupExpandedMassMailReceiversWhitelistSubsetProvider(arguments);
			Apply<IAntispamWhitelistSettings2>(subset =>
			{
				// The holder is set first so that both expansions read the new subset; the
				// provider receives the subset itself only after both recipient lists are built.
				whitelistHolder.Value = subset;
				ConfigurationProvider.AntispamReceiversEmailExclusionList = receiversWhitelistProvider.GetExpandedSubset(new GroupExpandedScanExclusions());
				ConfigurationProvider.MassMailReceiversEmailExclusionList = massMailReceiversWhitelistProvider.GetExpandedSubset(new GroupExpandedScanExclusions());
				ConfigurationProvider.AntispamWhitelistSettings = subset;
			});
		}

		/// <summary>
		/// The push runs once immediately, so a part has its settings before the constructor goes
		/// on. On each update the subset is loaded again from Configuration, not taken from the
		/// event.
		/// </summary>
		private void Apply<TSubset>(Action<TSubset> push)
		{
			push(Configuration.Load<TSubset>());
			Configuration.SubscribeToSubsetUpdatedEvent(typeof(TSubset), () => push(Configuration.Load<TSubset>()));
		}

		/// <summary>
		/// Builds the three filter arrays, all sharing one filter logger and the interceptor status
		/// header name.
		/// </summary>
		private void CreateFilters(ILicensingStatusProvider licensingStatusProvider, IAcceptedDomainsProvider acceptedDomainsProvider,
			ISubnetMaskParser subnetMaskParser, IAntispamStatisticsComponentDataFactory statisticsComponentDataFactory)
		{
			var filterLogger = new FilterLogger<IAntispamTransportMessage>(new ComponentLogger(_logFile, "Filters"));
			var filterEventsLogger = new ComponentLogger<MessageFilterEvents>(_logFile, "Filters");
			var licensingLogger = new ComponentLogger<LicensingEventType>(_logFile, "Licensing");
			var statusHeaderName = _headerNames.InterceptorStatus;
			// Read through a lambda, so each filter gets the statistics store when it calls it,
			// not a copy taken here.
			Func<IStatisticsComponentDataSink> statisticsComponentDataSink = () => Statistics;

			// The licence filter must stay first in this array.
			CommonFilters = new IAntispamPreprocessFilter[]
			{
				new LicenseBasedFilter(filterLogger, _resourceProvider, () => licensingStatusProvider, () => licensingLogger, statusHeaderName),
				new CommonSclAndOutboundFilter(filterLogger, acceptedDomainsProvider, ConfigurationProvider),
				new IpWhitelistBasedFilter(filterLogger, new ClientIpWhitelistMatcher(ConfigurationProvider, subnetMaskParser), statusHeaderName,
					filterEventsLogger, statisticsComponentDataSink, statisticsComponentDataFactory),
				new SenderAddressBasedFilter(filterLogger, new SenderWhitelistMatcher(ConfigurationProvider), statusHeaderName,
					filterEventsLogger, statisticsComponentDataSink, statisticsComponentDataFactory),
				new RecipientAddressBasedFilter(filterLogger, _logger, filterEventsLogger, ConfigurationProvider, statusHeaderName,
					statisticsComponentDataSink, statisticsComponentDataFactory),
				new PostmasterFilter(filterLogger, ConfigurationProvider, _logger, filterEventsLogger, statusHeaderName,
					statisticsComponentDataSink, statisticsComponentDataFactory)
			};

			// Filters that apply only to the antispam scan.
			_antispamFilters = new IHandler<IAntispamTransportMessage>[]
			{
				new AntispamSwitchBasedFilter(filterLogger, ConfigurationProvider, statusHeaderName),
				new AntispamEngineDisabledSwitchBasedFilter(filterLogger, ConfigurationProvider, statusHeaderName),
				new AntispamBasesStatusBasedFilter(filterLogger, statusHeaderName, ConfigurationProvider),
				new AntispamOutboundFilter(filterLogger, acceptedDomainsProvider, ConfigurationProvider, new TrustedMessageChecker(ConfigurationProvider),
					statusHeaderName, statisticsComponentDataFactory, statisticsComponentDataSink)
			};

			// The antiphishing scan has just its on/off switch filter.
			_antiphishingFilters = new IHandler<IAntispamTransportMessage>[]
			{
				new AntiphishingSwitchBasedFilter(filterLogger, ConfigurationProvider, statusHeaderName)
			};
		}

		/// <summary>
		/// The actions on a scanned message, in the order they must run: the filter action is chosen
		/// first, so that the others see it.
		/// </summary>
		private void SubscribeOnScanActions()
		{
			// One logger for the subject and SCL modifiers of both processors.
			var postProcessorsLogger = new ComponentLogger<AntispamMessagePostProcessorsEvents>(_logFile, "PostProcessors");
			// One backuper instance is subscribed to both processors and writes under the data
			// folder's backup folder.
			var messageBackuper = new MessageBackuper(
				new BackuperParameters { CurrentTimeProvider = _currentTimeProvider, BackupFolder = Path.Combine(_dataFolder, "backup"), Logger = _logger },
				ConfigurationProvider,
				_resourceProvider);
			var eventLog = new EventLogStandIn(new LogFile(Path.Combine(_dataFolder, "logs", "eventlog.log")));
			var templateTransformer = new TemplateTransformer();

			// Both notifiers write to the same event log file, each under its own name.
			var antispamNotifier = new AntispamMessageProcessedEventLogNotifier(eventLog, templateTransformer, "Antispam", CultureInfo.CurrentCulture, _resourceProvider);
			var antiphishingNotifier = new AntiphishingMessageProcessedEventLogNotifier(eventLog, templateTransformer, "Antiphishing", CultureInfo.CurrentCulture, _resourceProvider);
			// Both notifiers get the same subsets, and get them again on every update.
			Apply<IAntispamNotificationSubset>(subset => antispamNotifier.AntispamNotificationSubset = antiphishingNotifier.AntispamNotificationSubset = subset);
			Apply<IAntispamUpdateStatusSubset>(subset => antispamNotifier.AntispamUpdateStatusSubset = antiphishingNotifier.AntispamUpdateStatusSubset = subset);

			// Only the antispam chain writes the X-KSE-Antispam headers; the antiphishing chain
			// has no headers writer.
			_antispamProcessor.MessageScanned += new FilterActionChooser<AntispamScanResult>(ConfigurationProvider).OnMessageScanned;
			_antispamProcessor.MessageScanned += new MessageHeadersWriter(_headerNames).OnMessageScanned;
			_antispamProcessor.MessageScanned += new MessageSubjectModifier<AntispamScanResult>(ConfigurationProvider, postProcessorsLogger).OnMessageScanned;
			_antispamProcessor.MessageScanned += new AntispamMessageSclModifier<AntispamScanResult>(ConfigurationProvider, postProcessorsLogger).OnMessageScanned;
			_antispamProcessor.MessageScanned += messageBackuper.OnMessageScanned;
			_antispamProcessor.MessageScanned += antispamNotifier.OnMessageScanned;

			// Mirrors the antispam chain without the headers writer, in the same order: choose the
			// action, change the subject, set the SCL, back up, then notify.
			_antiphishingProcessor.MessageScanned += new FilterActionChooser<AntiphishingScanResult>(ConfigurationProvider).OnMessageScanned;
			_antiphishingProcessor.MessageScanned += new MessageSubjectModifier<AntiphishingScanResult>(ConfigurationProvider, postProcessorsLogger).OnMessageScanned;
			_antiphishingProcessor.MessageScanned += new AntispamMessageSclModifier<AntiphishingScanResult>(ConfigurationProvider, postProcessorsLogger).OnMessageScanned;
			_antiphishingProcessor.MessageScanned += messageBackuper.OnMessageScanned;
			_antiphishingProcessor.MessageScanned += antiphishingNotifier.OnMessageScanned;
		}
	}
}

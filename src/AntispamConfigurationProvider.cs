/*
 * Collects antispam configuration subsets passed in through property setters and turns them into
 * what the scanning side reads: address lists, per-verdict actions, an engine configuration object
 * and engine filter options. Setting GeneralSettings or AdvancedSettings rebuilds a cached
 * filter-option array. Setting the whitelist, blacklist or exclusion-list subsets raises change
 * events so subscribers can re-read the derived lists. The constructor loads the edge-deployment
 * flag before any setter can run, so every rebuilt filter-option array includes it. The derived
 * getters read the stored subsets without null checks, so each subset must be assigned before the
 * members that use it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BusinessRules.Scanning;
using Enterprise.Common;
using Enterprise.Configuration;
using Enterprise.Configuration.Subsets;
using Enterprise.Scanning.Antiphishing;
using Enterprise.Scanning.Antispam;
using Enterprise.Scanning.Common;
using Exchange.Scanning.Antispam.Interfaces;
using KasConfiguration = Exchange.Scanning.Antispam.Interfaces.KasConfiguration;

using BusinessRulesSettings = Configuration.SecurityForExchange.Antispam.BusinessRules;

namespace BusinessRules.Antispam
{
    public sealed class AntispamConfigurationProvider : IAntispamConfigurationProvider
    {
        [NotNull]
        private BusinessRulesSettings::IAntispamPerformanceSettings3 _performanceSettings;

        [CanBeNull]
        private BusinessRulesSettings::IAntispamGeneralSettings _generalSettings;

        [CanBeNull]
        private BusinessRulesSettings::IAntispamAdvancedSettings2 _advancedSettings;

        [CanBeNull]
        private BusinessRulesSettings::IGroupExpandedAntispamUserScanExclusions _antispamReceiversEmailExclusionList;

        [NotNull]
        private Configuration.SecurityForExchange.Ksn.IKsnCloudSettingsSubset4 _ksnCloudSettingsSubset;

        /// <summary>
        /// Maps each verdict except Phishing to its configured action. Only the ActionSettings
        /// setter fills it, so GetActionFor throws KeyNotFoundException for these verdicts until
        /// that setter has run.
        /// </summary>
        [NotNull]
        private Dictionary<AntispamVerdict, BusinessRulesSettings::IAntispamAction> _actionSettings =
            new Dictionary<AntispamVerdict, BusinessRulesSettings::IAntispamAction>();

        /// <summary>
        /// Holds the Clean and Phishing actions. Only the AntiphishingSettings setter fills it, and
        /// GetActionFor reads it for Phishing alone.
        /// </summary>
        [NotNull]
        private Dictionary<AntispamVerdict, BusinessRulesSettings::IAntispamAction> _antiphishingActionSettings =
            new Dictionary<AntispamVerdict, BusinessRulesSettings::IAntispamAction>();

        [NotNull]
        private FilterOption _isEdgeFilterOption;

        /// <summary>
        /// Starts empty, so CreateFilterOptions returns no options until GeneralSettings or
        /// AdvancedSettings is assigned and UpdateFilterOptions rebuilds it.
        /// </summary>
        [NotNull]
        private FilterOption[] _cachedFilterOptions = new FilterOption[0];

        [CanBeNull]
        private BusinessRulesSettings::IGroupExpandedAntispamMassMailReceiversWhitelistSubset _massMailReceiversEmailExclusionList; 
        
        [CanBeNull]
        private Configuration.SecurityForExchange.Antispam.Engine.IAntispamBlacklistSettings2 _antispamBlacklistSettings;

        [CanBeNull]
        private Configuration.SecurityForExchange.Antispam.Engine.IAntispamWhitelistSettings2 _antispamWhitelistSettings;

        
        private readonly ProductFeaturesFunctionalityChecker _productFeaturesFunctionalityChecker;

        private readonly int _applicationIdentifier;
        private readonly Version _applicationVersion;

        /// <summary>
        /// Evaluated once when the type is initialized, so adding or removing the file later has no
        /// effect while the loaded type lives.
        /// </summary>
        private static readonly bool IsUtfSpoofingEnabled = SpecialBehaviourFileExistsChecker
            .DoesFileExistInProductBinaryDirectory("utf_spoofing.enabler");

        public AntispamConfigurationProvider(
            IConfigurationManager configurationManager, Version applicationVersion, 
            ProductFeaturesFunctionalityChecker productFeaturesFunctionalityChecker, 
            bool isSilentOutboundAntispamDetectionEnabled)
        {
            // Sent to the engine as AppId by CreateKasConfiguration, cast to uint.
            _applicationIdentifier = 1168;
            _applicationVersion = applicationVersion;
            _productFeaturesFunctionalityChecker = productFeaturesFunctionalityChecker;

            // Runs during construction because UpdateFilterOptions includes _isEdgeFilterOption,
            // and the setters that trigger UpdateFilterOptions can only be called after
            // construction.
            InitIsEdgeFilterOption(configurationManager);

            IsSilentOutboundAntispamDetectionEnabled = isSilentOutboundAntispamDetectionEnabled;
        }

        /// <summary>
        /// Each event starts with a delegate attached, so the setters below can raise it without a
        /// null check.
        /// </summary>
        public event Action OnRecipientAddressWhiteListChanged = Actions.DoNothing;

        public event Action OnSenderWhitelistAddressChanged = Actions.DoNothing;

        public event Action OnAntispamBlackListSettingsChanged = Actions.DoNothing;

        public event Action OnMassMailSenderWhitelistAddressChanged = Actions.DoNothing;

        public event Action OnMassMailRecipientWhitelistAddressChanged = Actions.DoNothing;

        public BusinessRulesSettings::IAntispamPerformanceSettings3 PerformanceSettings
        {
            [NotNull]
            get { return _performanceSettings; }

            [NotNull]
            set { _performanceSettings = value; }
        }

        public BusinessRulesSettings::IAntispamGeneralSettings GeneralSettings
        {
            [NullIsOk]
            get { return _generalSettings; }

            [NullIsOk]
            set
            {
                _generalSettings = value;
                // Rebuilds the cached filter options from the new value. Assigning null drops this
                // subset's options but keeps the fixed ones.
                UpdateFilterOptions();
            }
        }

        public BusinessRulesSettings::IAntispamAdvancedSettings2 AdvancedSettings
        {
            [NullIsOk]
            get { return _advancedSettings; }

            [NullIsOk]
            set
            {
                _advancedSettings = value;
                UpdateFilterOptions();
            }
        }

        public bool IsSilentOutboundAntispamDetectionEnabled { get; }

        public IEnumerable<string> AntispamReceiversWhiteList
        {
            get
            {
                // Enabled is checked when the property is read, and a disabled list yields an
                // empty sequence. For an enabled list, entries are trimmed lazily as the result is
                // enumerated.
                return AntispamReceiversEmailExclusionList.Enabled
                    ? AntispamReceiversEmailExclusionList.List
                                                         .Select(addressMask => addressMask.Email.Trim())
                    : Enumerable.Empty<string>();
            }
        }

        public IEnumerable<string> AntispamSenderWhitelist
        {
            get
            {
                // Keeps sender email entries that are not marked mass-mail-only. Unlike the
                // receiver lists, the values are returned untrimmed.
                return AntispamWhitelistSettings.Items
                    .Where(item => item.IsSender && !item.IsMassMailExclusionOnly
                        && item.ItemType == Configuration.SecurityForExchange.Antispam.Engine.AntispamWhitelistItemType.Email)
                    .Select(item => item.ItemValue);
            }

        }

        public IEnumerable<string> SenderIpAddressBlacklist
        {
            get
            {
                return AntispamBlacklistSettings.Items.Where(item =>
                    item.ItemType == Configuration.SecurityForExchange.Antispam.Engine.AntispamBlacklistItemType.Ip)
                    .Select(item => item.ItemValue);
            }
        }
        public IEnumerable<string> SenderEmailAddressBlacklist
        {
            get
            {
                return AntispamBlacklistSettings.Items.Where(item =>
                     item.ItemType == Configuration.SecurityForExchange.Antispam.Engine.AntispamBlacklistItemType.Email)
                    .Select(item => item.ItemValue);
            }
        }

        public IEnumerable<string> MassMailSenderAddressWhiteList
        {
            get
            {
                // Unlike AntispamSenderWhitelist, this keeps mass-mail-only sender entries, so
                // such an address appears here but not in the general sender whitelist.
                return AntispamWhitelistSettings.Items.Where(item =>
                                                  item.IsSender && item.ItemType ==
                                                                   Configuration.SecurityForExchange.Antispam.Engine.AntispamWhitelistItemType.
                                                                                Email)
                                                        .Select(item => item.ItemValue);
            }
        }

        public IEnumerable<string> MassMailRecipientAddressWhiteList
        {
            get
            {
                if (!MassMailReceiversEmailExclusionList.Enabled)
                {
                    return Enumerable.Empty<string>();
                }
                return MassMailReceiversEmailExclusionList.List
                                                         .Select(addressMask => addressMask.Email.Trim());
            }
        }

        public Configuration.SecurityForExchange.Antispam.Engine.IMoebiusSettings MoebiusSettings { get; set; }

        public IAntispamDnsBlacklistSettings DnsBlacklistSettings { get; set; }

        public IAntispamSpamUrlRealtimeBlocklistSettings SpamUrlRealtimeBlocklistSettings { get; set; }

        public BusinessRulesSettings::IAntispamActionSettings2 ActionSettings
        {
            // Write-only: the setter spreads the subset across _actionSettings, so there is no
            // single object to return.
            get { throw new NotSupportedException(); }
            set
            {
                // Builds a complete new dictionary from the old entries, then swaps the reference,
                // so a lookup never sees a partly filled table.
                _actionSettings = new Dictionary<AntispamVerdict, BusinessRulesSettings::IAntispamAction>(_actionSettings)
                {
                    // Clean always maps to a pass action whatever the incoming settings say. The
                    // other five verdicts take the subset's values.
                    [AntispamVerdict.Clean] = new PassAction(),
                    [AntispamVerdict.Spam] = value.Spam,
                    [AntispamVerdict.ProbableSpam] = value.ProbableSpam,
                    [AntispamVerdict.Formal] = value.Formal,
                    [AntispamVerdict.Blacklisted] = value.Blacklisted,
                    [AntispamVerdict.MassMail] = value.MassMail
                };
            }
        }

        public BusinessRulesSettings::IAntiphishingSettings2 AntiphishingSettings
        {
            get { throw new NotSupportedException(); }
            set
            {
                // The only place the two phishing-checker flags are set.
                UseStandardPhishingChecker = value.UseStandardChecker;
                UseWmufPhishingChecker = value.UseWmufChecker;
                // Uses the same copy-and-swap as ActionSettings: Clean is forced to pass and
                // Phishing takes the configured action.
                _antiphishingActionSettings = new Dictionary<AntispamVerdict, BusinessRulesSettings::IAntispamAction>(_antiphishingActionSettings)
                {
                    [AntispamVerdict.Clean] = new PassAction(),
                    [AntispamVerdict.Phishing] = value.PhishingAction
                };
            }
        }

        public BusinessRulesSettings::IGroupExpandedAntispamUserScanExclusions AntispamReceiversEmailExclusionList
        {
            get
            {
                return _antispamReceiversEmailExclusionList;
            }
            set
            {
                _antispamReceiversEmailExclusionList = value;
                // Raised after the field is updated, so handlers that read
                // AntispamReceiversWhiteList see the new list.
                OnRecipientAddressWhiteListChanged();
            }
        }

        public BusinessRulesSettings::IGroupExpandedAntispamMassMailReceiversWhitelistSubset MassMailReceiversEmailExclusionList
        {
            get
            {
                return _massMailReceiversEmailExclusionList;
            }
            set
            {
                _massMailReceiversEmailExclusionList = value;
                OnMassMailRecipientWhitelistAddressChanged();
            }
        }

        public Configuration.SecurityForExchange.Antispam.Engine.IAntispamWhitelistSettings2 AntispamWhitelistSettings
        {
            get
            {
                return _antispamWhitelistSettings;
            }
            set
            {
                _antispamWhitelistSettings = value;
                // Both events fire because AntispamSenderWhitelist and
                // MassMailSenderAddressWhiteList both derive from this one subset.
                OnSenderWhitelistAddressChanged();
                OnMassMailSenderWhitelistAddressChanged();
            }
        }

        public Configuration.SecurityForExchange.Antispam.Engine.IAntispamBlacklistSettings2 AntispamBlacklistSettings
        {
            get
            {
                return _antispamBlacklistSettings;
            }
            set
            {
                _antispamBlacklistSettings = value;
                // Handlers can re-read SenderIpAddressBlacklist and SenderEmailAddressBlacklist,
                // which both derive from this subset.
                OnAntispamBlackListSettingsChanged();
            }
        }

        public Configuration.SecurityForExchange.Ksn.IKsnCloudSettingsSubset4 KsnCloudSettingsSubset
        {
            get { return _ksnCloudSettingsSubset; }
            set { _ksnCloudSettingsSubset = value; }
        }

        public Configuration.SecurityForExchange.Updates.IAntispamUpdateStatusSubset UpdateStatus { get; set; }

        public bool UseStandardPhishingChecker { get; private set; }

        public bool UseWmufPhishingChecker { get; private set; }

        public TimeSpan Timeout
        {
            [NotNull]
            get { return TimeSpan.FromSeconds(PerformanceSettings.TimeoutInSeconds); }
        }

        public long MaximumMessageSizeInBytes
        {
            get
            {
                // convert to BYTES
                long bytes = PerformanceSettings.MessageMaximumSizeInKb * 1024L;

                // The multiplication above uses long, so large kilobyte values cannot overflow
                // int, and the result is then capped. For example, 10240 KB gives 10,485,760
                // bytes, which is below the cap and is returned unchanged.
                return Math.Min(2146435072, bytes);
            }
        }

        public BusinessRulesSettings::IAntispamAction GetActionFor(AntispamVerdict antispamVerdict)
        {
            // Phishing is looked up in the antiphishing table and every other verdict in the
            // general action table. Clean exists in both, and a verdict absent from its table
            // throws KeyNotFoundException.
            switch (antispamVerdict)
            {
                case AntispamVerdict.Phishing:
                    return _antiphishingActionSettings[antispamVerdict];

                default:
                    return _actionSettings[antispamVerdict];
            }
        }

        public KasConfiguration CreateKasConfiguration()
        {
            // Combines fixed engine switches with values from AdvancedSettings, GeneralSettings,
            // DnsBlacklistSettings, SpamUrlRealtimeBlocklistSettings, MoebiusSettings and
            // KsnCloudSettingsSubset, all read without null checks, so each must be assigned
            // first. Cloud use is decided by ShouldUseCloud. Moebius is on only when both its
            // setting and the updates-functionality check allow it.
            return new KasConfiguration
            {
                ParsePlainText = true,
                ParseHtml = true,
                UseProfiles = true,
                UseMassMail = true,
                UseGsg = AdvancedSettings.UseGsg,
                UseContentFiltration = true,
                ReceivedHeadersLimit = 4,
                AppId = (uint)_applicationIdentifier,
                AppVersionMajor = (uint)_applicationVersion.Major,
                AppVersionMinor = (uint)_applicationVersion.Minor,
                AppVersionBuild = (uint)_applicationVersion.Build,

                ParseMsoffice = GeneralSettings.ParseMsoffice,
                ParsePdf = GeneralSettings.ParsePdf,
                ParseRtf = GeneralSettings.ParseRtf,
                UseDns = AdvancedSettings.UseDns,
                UseSpf = AdvancedSettings.UseSpf,
                UseDnsBlacklistDefault = false,
                UseSpamUrlRealtimeBlocklistsDefault = false,


                // enabling/disabling based on license features
                UseCloud = ShouldUseCloud(),
                CloudTimeout = (uint)AdvancedSettings.CloudTimeout,
                DnsTimeout = (uint)AdvancedSettings.DnsTimeout,
                UrgentDetectionSystemTimeout = (uint)AdvancedSettings.UrgentDetectionSystemTimeout,

                UseDnsBlacklist = DnsBlacklistSettings.Enabled,
                UseSpamUrlRealtimeBlocklists = SpamUrlRealtimeBlocklistSettings.Enabled,
                UseMoebius = MoebiusSettings.IsMoebiusEnabled && _productFeaturesFunctionalityChecker.IsFunctionalityWithUpdatesAllowed()
            };
        }

        public bool ShouldUseCloud()
        {
            // Any nonzero KsnCloudType counts as cloud enabled. The product features checker makes
            // the final decision, together with AdvancedSettings.
            return _productFeaturesFunctionalityChecker.ShouldUseKsn(KsnCloudSettingsSubset.KsnCloudType != 0, AdvancedSettings);
        }

        public bool AreExternalServicesAllowed()
        {
            // Applies the same nonzero KsnCloudType test as ShouldUseCloud but does not pass the
            // advanced settings.
            return _productFeaturesFunctionalityChecker.AreExternalServicesAllowed(KsnCloudSettingsSubset.KsnCloudType != 0);
        }

        public IEnumerable<string> GetClientIPWhitelist()
        {
            // Returns the values of whitelist entries typed as client IP, regardless of their
            // sender or mass-mail flags.
            return AntispamWhitelistSettings.Items
                .Where(item => item.ItemType == 
                    Configuration.SecurityForExchange.Antispam.Engine.AntispamWhitelistItemType.ClientIp)
                .Select(item => item.ItemValue);
        }

        [NotNull]
        [ItemNotNull]
        public FilterOption[] CreateFilterOptions()
        {
            // Returns the cached array itself instead of building a new one, so every caller
            // between two rebuilds shares the same instance.
            return _cachedFilterOptions;
        }

        public FilterOption GetFilterOptionForOutboundMessage(bool isMessageOutbound)
        {
            // Built fresh on each call, with value 1 for outbound messages and 0 otherwise. It is
            // not part of the cached array.
            return new FilterOption
            {
                Name = "OUTBOUND",
                Value = isMessageOutbound ? 1 : 0,
            };
        }

        private void InitIsEdgeFilterOption(IConfigurationManager configurationManager)
        {
            // Loads the deployment information once and stores 1 for an edge deployment, 0
            // otherwise.
            _isEdgeFilterOption = new FilterOption
            {
                Name = "MTA_IS_ON_EDGE",
                Value = configurationManager.Load<Configuration.SecurityForExchange.IKseDeploymentInformation>().IsEdge ? 1 : 0,
            };
        }

        private void UpdateFilterOptions()
        {
            // The order is advanced-subset options, general-subset options, the fixed size-limit
            // and edge options, then the Unicode spoofing option. No de-duplication happens across
            // these groups, so a name produced by both subsets appears twice.
            _cachedFilterOptions =
                GetFilterOptionsFromSubset(AdvancedSettings)
                    .Concat(GetFilterOptionsFromSubset(GeneralSettings))
                    .Concat(GetAdditionalFilterOptions())
                    .Concat(GetUtfSpoofingOptions())
                    .ToArray();
        }

        [NotNull]
        private IEnumerable<FilterOption> GetAdditionalFilterOptions()
        {
            return new[]
            {
                new FilterOption
                {
                    // Uses the same constant that caps MaximumMessageSizeInBytes.
                    Name = "CF_SIZE_LIMIT",
                    Value = 2146435072
                },
                _isEdgeFilterOption
            };
        }

        [NotNull]
        private IEnumerable<FilterOption> GetUtfSpoofingOptions()
        {
            return new[]
            {
                new FilterOption
                {
                    // The value is 1 when the enabler file was found at type initialization,
                    // otherwise 0.
                    Name = "UNICODE_SPOOF",
                    Value = IsUtfSpoofingEnabled ? 1 : 0
                }
            };
        }

        [NotNull]
        private static IEnumerable<FilterOption> GetFilterOptionsFromSubset(object source)
        {
            // A subset that has not been assigned contributes no options.
            if (source == null)
            {
                return Enumerable.Empty<FilterOption>();
            }

            // Keyed by option name, so when two properties of one subset carry the same name, the
            // one visited last wins.
            var dictionary = new Dictionary<string, int>();

            // A bool becomes 1 or 0. Any other value is unboxed as int, so a property of another
            // type throws InvalidCastException.
            Converter<object, int> toInt32 = value => value is bool ? ((bool)value ? 1 : 0) : (int)value;

            // Scans the runtime type of the subset, so properties of the concrete implementation
            // are read. For example, a true property tagged with option name X yields the option
            // X=1.
            foreach (var propertyInfo in source.GetType().GetProperties())
            {
                foreach (var attribute in propertyInfo.GetCustomAttributes(
                    typeof(Configuration.SecurityForExchange.Antispam.Engine.DynamicOptionNameAttribute), false))
                {
                    // A property with several of these attributes is emitted once under each of
                    // their names.
                    dictionary[((Configuration.SecurityForExchange.Antispam.Engine.DynamicOptionNameAttribute)attribute).Name] = 
                        toInt32(propertyInfo.GetValue(source, null));
                }
            }

            return dictionary.Select(pair => new FilterOption { Name = pair.Key, Value = pair.Value }).ToArray();
        }

        /// <summary>
        /// Serves as the Clean action in both tables: it passes the message with an empty subject
        /// prefix, and the remaining flags stay false.
        /// </summary>
        private sealed class PassAction : Configuration.SecurityForExchange.Antispam.BusinessRules.IAntispamAction
        {
            public PassAction()
            {
                Action = Configuration.SecurityForExchange.Antispam.BusinessRules.AntispamFilterAction.PassMessage;
                SubjectPrefix = string.Empty;
            }

            public Configuration.SecurityForExchange.Antispam.BusinessRules.AntispamFilterAction Action { get; set; }

            public bool AddSpamConfidenceLevelHeader { get; set; }

            public bool AddSubjectPrefix { get; set; }

            public string SubjectPrefix { get; set; }

            public bool BackupMessage { get; set; }
        }
    }
}

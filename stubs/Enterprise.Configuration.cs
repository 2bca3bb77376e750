// Replacement for the product's configuration service: only the members this component calls. It loads
// the subsets from the settings file and keeps them in memory; an update replaces one subset and raises
// its subset-updated event.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using Configuration.Subsets.SecurityForExchange.Antispam;
using Configuration.Subsets.Service;

namespace Enterprise.Configuration
{
    public interface IConfigurationManager
    {
        T Load<T>();
    }

    /// <summary>
    /// Each subset is a section of the settings file named after its class. A subset interface is
    /// read through the class that implements it; any other class is read as itself.
    /// </summary>
    public sealed class JsonConfigurationManager : IConfigurationManager, UpdateNotifications.IAfterSubsetUpdatedEventSource
    {
        private static readonly Dictionary<Type, Type> SubsetClasses = new Dictionary<Type, Type>
        {
            { typeof(global::Configuration.SecurityForExchange.IKseDeploymentInformation), typeof(KseDeploymentInformation) },
            { typeof(global::Configuration.SecurityForExchange.Ksn.IKsnCloudSettingsSubset4), typeof(KsnCloudSettingsSubset) },
            { typeof(global::Configuration.SecurityForExchange.Updates.IAntispamUpdateStatusSubset), typeof(AntispamUpdateStatusSubset) },
            { typeof(global::Configuration.SecurityForExchange.Notifications.IAntispamNotificationSubset), typeof(AntispamNotificationSubset) },
            { typeof(global::Configuration.SecurityForExchange.Antispam.BusinessRules.IAntispamActionSettings2), typeof(AntispamActionSettings) },
            { typeof(global::Configuration.SecurityForExchange.Antispam.BusinessRules.IAntiphishingSettings2), typeof(AntiphishingSettings) },
            { typeof(global::Configuration.SecurityForExchange.Antispam.BusinessRules.IAntispamPerformanceSettings3), typeof(AntispamPerformanceSettings) },
            { typeof(global::Configuration.SecurityForExchange.Antispam.BusinessRules.IAntispamGeneralSettings), typeof(AntispamGeneralSettings) },
            { typeof(global::Configuration.SecurityForExchange.Antispam.BusinessRules.IAntispamAdvancedSettings2), typeof(AntispamAdvancedSettings) },
            { typeof(global::Configuration.SecurityForExchange.Antispam.BusinessRules.IContentReputationSettings), typeof(ContentReputationSettings) },
            { typeof(global::Configuration.SecurityForExchange.Antispam.Engine.IAntispamWhitelistSettings2), typeof(AntispamWhitelistSettings) },
            { typeof(global::Configuration.SecurityForExchange.Antispam.Engine.IAntispamBlacklistSettings2), typeof(AntispamBlacklistSettings) },
            { typeof(global::Configuration.SecurityForExchange.Antispam.Engine.IMoebiusSettings), typeof(MoebiusSettings) },
            { typeof(Scanning.Antispam.IAntispamDnsBlacklistSettings), typeof(AntispamDnsBlacklistSettings) },
            { typeof(Scanning.Antispam.IAntispamSpamUrlRealtimeBlocklistSettings), typeof(AntispamSpamUrlRealtimeBlocklistSettings) },
        };

        private static readonly JsonSerializerOptions Options = new JsonSerializerOptions { Converters = { new JsonStringEnumConverter() } };

        private readonly JsonDocument _settings;
        private readonly Dictionary<Type, object> _subsets = new Dictionary<Type, object>();
        private readonly Dictionary<Type, Action> _subsetUpdated = new Dictionary<Type, Action>();

        public JsonConfigurationManager(string settingsFile)
        {
            _settings = JsonDocument.Parse(File.ReadAllText(settingsFile));
        }

        /// <summary>
        /// A section that the file lacks throws, naming it.
        /// </summary>
        public T Load<T>()
        {
            lock (_subsets)
            {
                if (!_subsets.TryGetValue(typeof(T), out var subset))
                {
                    var subsetClass = SubsetClasses.TryGetValue(typeof(T), out var implementation) ? implementation : typeof(T);
                    if (!_settings.RootElement.TryGetProperty(subsetClass.Name, out var section))
                    {
                        throw new KeyNotFoundException("The settings file has no section " + subsetClass.Name);
                    }

                    subset = section.Deserialize(subsetClass, Options);
                    _subsets[typeof(T)] = subset;
                }

                return (T)subset;
            }
        }

        /// <summary>
        /// Replaces the subset, then raises its subset-updated event.
        /// </summary>
        public void Update<T>(T subset)
        {
            Action handlers;
            lock (_subsets)
            {
                _subsets[typeof(T)] = subset;
                _subsetUpdated.TryGetValue(typeof(T), out handlers);
            }

            handlers?.Invoke();
        }

        public void SubscribeToSubsetUpdatedEvent(Type subsetType, Action handler)
        {
            lock (_subsets)
            {
                _subsetUpdated[subsetType] = _subsetUpdated.TryGetValue(subsetType, out var handlers) ? handlers + handler : handler;
            }
        }
    }
}

namespace Enterprise.Configuration.UpdateNotifications
{
    public interface IAfterSubsetUpdatedEventSource
    {
        void SubscribeToSubsetUpdatedEvent(Type subsetType, Action handler);
    }
}

namespace Enterprise.Configuration.Subsets
{
    public interface IEntityListSettings<TItem>
    {
        bool Enabled { get; set; }
        List<TItem> List { get; }
    }
}

namespace Enterprise.Configuration.Subsets.Updates
{
    public interface IUpdateStatus
    {
        bool AreBasesOutdated { get; }
    }
}

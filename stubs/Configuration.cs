// Replacement for the product's configuration subsets: the interfaces this component reads, and the
// plain subset classes that the configuration replacement loads from the settings file.
using System;
using System.Collections.Generic;
using Configuration.SecurityForExchange.Antispam.BusinessRules;
using Configuration.SecurityForExchange.Antispam.Engine;
using Configuration.SecurityForExchange.ScanExcludedItem;
using Enterprise.Configuration.Subsets;
using Enterprise.Scanning.Antispam;

namespace Configuration.SecurityForExchange
{
    public interface IKseDeploymentInformation
    {
        bool IsEdge { get; }
    }
}
namespace Configuration.SecurityForExchange.Updates
{
    public interface IAntispamUpdateStatusSubset : Enterprise.Configuration.Subsets.Updates.IUpdateStatus
    {
        DateTime? IssueDate { get; }
    }
}
namespace Configuration.SecurityForExchange.Ksn
{
    public enum KsnCloudType { Unknown, Global }
    public interface IKsnCloudSettingsSubset4
    {
        KsnCloudType KsnCloudType { get; }
    }
}
namespace Configuration.SecurityForExchange.Notifications
{
    public interface IAntispamNotificationSubset
    {
        INotificationSettings SpamNotificationSettings { get; }
        INotificationSettings MassMailNotificationSettings { get; }
        INotificationSettings PhishingNotificationSettings { get; }
    }
    public interface INotificationSettings
    {
        bool IsEnabled { get; }
        string BodyTemplate { get; }
    }
}
namespace Configuration.SecurityForExchange.ScanExcludedItem
{
    public interface IExpandedScanExcludedItem
    {
        string Email { get; }
    }

    public sealed class ExpandedScanExcludedItem : IExpandedScanExcludedItem
    {
        public ExpandedScanExcludedItem(string email)
        {
            Email = email;
        }

        public string Email { get; }

        public override string ToString() => Email;
    }
}
namespace Configuration.SecurityForExchange.Antispam.BusinessRules
{
    public enum AntispamFilterAction { PassMessage, DoNothing, Quarantine, Delete }
    public interface IAntispamAction
    {
        AntispamFilterAction Action { get; }
        bool AddSpamConfidenceLevelHeader { get; }
        bool AddSubjectPrefix { get; }
        string SubjectPrefix { get; }
        bool BackupMessage { get; }
    }
    public interface IAntispamActionSettings2
    {
        IAntispamAction Spam { get; }
        IAntispamAction ProbableSpam { get; }
        IAntispamAction Formal { get; }
        IAntispamAction Blacklisted { get; }
        IAntispamAction MassMail { get; }
    }
    public interface IAntiphishingSettings2
    {
        bool UseStandardChecker { get; }
        bool UseWmufChecker { get; }
        IAntispamAction PhishingAction { get; }
    }
    public interface IAntispamPerformanceSettings3
    {
        int TimeoutInSeconds { get; }
        int MessageMaximumSizeInKb { get; }
    }
    public interface IAntispamGeneralSettings
    {
        bool ProtectionEnabled { get; }
        bool JalsanorEngineDisabled { get; }
        bool OutboundMailProtectionEnabled { get; }
        bool ParseMsoffice { get; }
        bool ParsePdf { get; }
        bool ParseRtf { get; }
    }
    public interface IAntispamAdvancedSettings2
    {
        bool UseGsg { get; }
        bool UseDns { get; }
        bool UseSpf { get; }
        int CloudTimeout { get; }
        int DnsTimeout { get; }
        int UrgentDetectionSystemTimeout { get; }
        bool IgnoreConnectionTrust { get; }
        bool EnablePostmasterAddressExclusion { get; }
    }
    public interface IContentReputationSettings
    {
        bool IsContentReputationEnabled { get; }
    }
    public interface IGroupExpandedAntispamUserScanExclusions : IEntityListSettings<Configuration.SecurityForExchange.ScanExcludedItem.IExpandedScanExcludedItem> { }
    public interface IGroupExpandedAntispamMassMailReceiversWhitelistSubset : IEntityListSettings<Configuration.SecurityForExchange.ScanExcludedItem.IExpandedScanExcludedItem> { }
}
namespace Configuration.SecurityForExchange.Antispam.Engine
{
    public enum AntispamWhitelistItemType { Email, ClientIp, User, Group, DistributionList }
    public enum AntispamBlacklistItemType { Email, Ip }
    public interface IAntispamExclusionsItem
    {
        string ItemValue { get; }
    }
    public interface IAntispamWhitelistItem : IAntispamExclusionsItem
    {
        AntispamWhitelistItemType ItemType { get; }
        bool IsSender { get; }
        bool IsMassMailExclusionOnly { get; }
    }
    public interface IAntispamBlacklistItem : IAntispamExclusionsItem
    {
        AntispamBlacklistItemType ItemType { get; }
    }
    public interface IAntispamWhitelistSettings2
    {
        IEnumerable<IAntispamWhitelistItem> Items { get; }
    }
    public interface IAntispamBlacklistSettings2
    {
        IEnumerable<IAntispamBlacklistItem> Items { get; }
    }
    public interface IMoebiusSettings
    {
        bool IsMoebiusEnabled { get; }
    }
    public sealed class DynamicOptionNameAttribute : Attribute
    {
        public string Name;
    }
}
namespace Configuration.Subsets.Service
{
    public sealed class KseDeploymentInformation : Configuration.SecurityForExchange.IKseDeploymentInformation
    {
        public bool IsEdge { get; set; }
    }

    public sealed class KsnCloudSettingsSubset : Configuration.SecurityForExchange.Ksn.IKsnCloudSettingsSubset4
    {
        public Configuration.SecurityForExchange.Ksn.KsnCloudType KsnCloudType { get; set; }
    }
}
namespace Configuration.Subsets.SecurityForExchange.Antispam
{
    public sealed class AntispamUpdateStatusSubset : Configuration.SecurityForExchange.Updates.IAntispamUpdateStatusSubset
    {
        public DateTime? IssueDate { get; set; }

        public bool AreBasesOutdated { get; set; }
    }

    public sealed class NotificationSettings : Configuration.SecurityForExchange.Notifications.INotificationSettings
    {
        public bool IsEnabled { get; set; }

        public string BodyTemplate { get; set; }
    }

    public sealed class AntispamNotificationSubset : Configuration.SecurityForExchange.Notifications.IAntispamNotificationSubset
    {
        public NotificationSettings SpamNotificationSettings { get; set; }

        public NotificationSettings MassMailNotificationSettings { get; set; }

        public NotificationSettings PhishingNotificationSettings { get; set; }

        Configuration.SecurityForExchange.Notifications.INotificationSettings Configuration.SecurityForExchange.Notifications.IAntispamNotificationSubset.SpamNotificationSettings => SpamNotificationSettings;

        Configuration.SecurityForExchange.Notifications.INotificationSettings Configuration.SecurityForExchange.Notifications.IAntispamNotificationSubset.MassMailNotificationSettings => MassMailNotificationSettings;

        Configuration.SecurityForExchange.Notifications.INotificationSettings Configuration.SecurityForExchange.Notifications.IAntispamNotificationSubset.PhishingNotificationSettings => PhishingNotificationSettings;
    }

    public sealed class AntispamAction : IAntispamAction
    {
        public AntispamFilterAction Action { get; set; }

        public bool AddSpamConfidenceLevelHeader { get; set; }

        public bool AddSubjectPrefix { get; set; }

        public string SubjectPrefix { get; set; } = string.Empty;

        public bool BackupMessage { get; set; }
    }

    public sealed class AntispamActionSettings : IAntispamActionSettings2
    {
        public AntispamAction Spam { get; set; }

        public AntispamAction ProbableSpam { get; set; }

        public AntispamAction Formal { get; set; }

        public AntispamAction Blacklisted { get; set; }

        public AntispamAction MassMail { get; set; }

        IAntispamAction IAntispamActionSettings2.Spam => Spam;

        IAntispamAction IAntispamActionSettings2.ProbableSpam => ProbableSpam;

        IAntispamAction IAntispamActionSettings2.Formal => Formal;

        IAntispamAction IAntispamActionSettings2.Blacklisted => Blacklisted;

        IAntispamAction IAntispamActionSettings2.MassMail => MassMail;
    }

    public sealed class AntiphishingSettings : IAntiphishingSettings2
    {
        public bool UseStandardChecker { get; set; }

        public bool UseWmufChecker { get; set; }

        public AntispamAction PhishingAction { get; set; }

        IAntispamAction IAntiphishingSettings2.PhishingAction => PhishingAction;
    }

    public sealed class AntispamPerformanceSettings : IAntispamPerformanceSettings3
    {
        public int TimeoutInSeconds { get; set; }

        public int MessageMaximumSizeInKb { get; set; }
    }

    public sealed class AntispamGeneralSettings : IAntispamGeneralSettings
    {
        public bool ProtectionEnabled { get; set; }

        public bool JalsanorEngineDisabled { get; set; }

        public bool OutboundMailProtectionEnabled { get; set; }

        public bool ParseMsoffice { get; set; }

        public bool ParsePdf { get; set; }

        public bool ParseRtf { get; set; }
    }

    /// <summary>
    /// The engine reads some advanced settings as dynamic filter options, under the names that
    /// their attributes give.
    /// </summary>
    public sealed class AntispamAdvancedSettings : IAntispamAdvancedSettings2
    {
        [DynamicOptionName(Name = "USE_GSG")]
        public bool UseGsg { get; set; }

        [DynamicOptionName(Name = "USE_DNS")]
        public bool UseDns { get; set; }

        [DynamicOptionName(Name = "USE_SPF")]
        public bool UseSpf { get; set; }

        public int CloudTimeout { get; set; }

        [DynamicOptionName(Name = "DNS_TIMEOUT")]
        public int DnsTimeout { get; set; }

        public int UrgentDetectionSystemTimeout { get; set; }

        public bool IgnoreConnectionTrust { get; set; }

        public bool EnablePostmasterAddressExclusion { get; set; }
    }

    public sealed class ContentReputationSettings : IContentReputationSettings
    {
        public bool IsContentReputationEnabled { get; set; }
    }

    public sealed class AntispamWhitelistItem : IAntispamWhitelistItem
    {
        public string ItemValue { get; set; }

        public AntispamWhitelistItemType ItemType { get; set; }

        public bool IsSender { get; set; }

        public bool IsMassMailExclusionOnly { get; set; }
    }

    public sealed class AntispamWhitelistSettings : IAntispamWhitelistSettings2
    {
        public List<AntispamWhitelistItem> Items { get; set; } = new List<AntispamWhitelistItem>();

        IEnumerable<IAntispamWhitelistItem> IAntispamWhitelistSettings2.Items => Items;
    }

    public sealed class AntispamBlacklistItem : IAntispamBlacklistItem
    {
        public string ItemValue { get; set; }

        public AntispamBlacklistItemType ItemType { get; set; }
    }

    public sealed class AntispamBlacklistSettings : IAntispamBlacklistSettings2
    {
        public List<AntispamBlacklistItem> Items { get; set; } = new List<AntispamBlacklistItem>();

        IEnumerable<IAntispamBlacklistItem> IAntispamBlacklistSettings2.Items => Items;
    }

    public sealed class MoebiusSettings : IMoebiusSettings
    {
        public bool IsMoebiusEnabled { get; set; }
    }

    public sealed class AntispamDnsBlacklistSettings : IAntispamDnsBlacklistSettings
    {
        public bool Enabled { get; set; }
    }

    public sealed class AntispamSpamUrlRealtimeBlocklistSettings : IAntispamSpamUrlRealtimeBlocklistSettings
    {
        public bool Enabled { get; set; }
    }

    /// <summary>
    /// A group-expanded list: filled by the group-expanded providers, never read from the settings
    /// file.
    /// </summary>
    public sealed class GroupExpandedScanExclusions : IGroupExpandedAntispamUserScanExclusions, IGroupExpandedAntispamMassMailReceiversWhitelistSubset
    {
        public bool Enabled { get; set; }

        public List<IExpandedScanExcludedItem> List { get; } = new List<IExpandedScanExcludedItem>();
    }
}

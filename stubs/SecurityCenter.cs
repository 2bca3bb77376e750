// Replacement for the product's Security Center integration interfaces: only the members this component
// calls, and a plain stand-in for the Security Center events notifier that records each event in a file.
using Enterprise.Common.Logging;
using Enterprise.Ksc.Integration.Interfaces.Events;
using Enterprise.Ksc.Integration.Interfaces.Events.Kse;

namespace Enterprise.Ksc.Integration.Interfaces.Events
{
    public sealed class KscEvent
    {
        public KscEvent(string eventType, string description)
        {
            EventType = eventType;
            Description = description;
        }

        public string EventType { get; }

        public string Description { get; }

        public override string ToString() => $"{EventType}: {Description}";
    }

    public sealed class KscEventSettings
    {
        public KscEventSettings(string eventType)
        {
            EventType = eventType;
        }

        public string EventType { get; }

        public KscEvent ToKscEventWithDescription(string description) => new KscEvent(EventType, description);
    }
}

namespace Enterprise.Ksc.Integration.Interfaces.Events.Kse
{
    public interface IKseKscEventSettingsFactory
    {
        KscEventSettings CreateOutboundMailDetectedEventSettings();
    }

    public sealed class KseKscEventSettingsFactory : IKseKscEventSettingsFactory
    {
        public KscEventSettings CreateOutboundMailDetectedEventSettings() => new KscEventSettings("OutboundMailDetected");
    }
}

namespace Kse.Ksc.Integration.Interfaces
{
    public interface IKseProductSpecificKscEventsNotifier
    {
        IKseKscEventSettingsFactory KscEventSettingsFactory { get; }
        void NotifyEvent(KscEvent kscEvent);
    }

    /// <summary>
    /// Plain stand-in for the Security Center events notifier: each event becomes a line of the file.
    /// </summary>
    public sealed class SecurityCenterEventsNotifierStandIn : IKseProductSpecificKscEventsNotifier
    {
        private readonly LogFile _file;

        public SecurityCenterEventsNotifierStandIn(LogFile file)
        {
            _file = file;
        }

        public IKseKscEventSettingsFactory KscEventSettingsFactory { get; } = new KseKscEventSettingsFactory();

        public void NotifyEvent(KscEvent kscEvent) => _file.WriteLine("SecurityCenter", kscEvent.ToString());
    }
}

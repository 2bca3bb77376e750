using System;
using System.Collections.Generic;
using System.IO;

namespace Enterprise.Ksc.Integration.Interfaces.Events
{
    // used by: (other missing types only)
    public sealed class KscEvent { }
    // used by: (other missing types only)
    public sealed class KscEventSettings
    {
        public KscEvent ToKscEventWithDescription(string description) { throw null; }
    }
}
namespace Enterprise.Ksc.Integration.Interfaces.Events.Kse
{
    // used by: (other missing types only)
    public interface IKseKscEventSettingsFactory
    {
        Enterprise.Ksc.Integration.Interfaces.Events.KscEventSettings CreateOutboundMailDetectedEventSettings();
    }
}
namespace Kse.Ksc.Integration.Interfaces
{
    // used by: OnScanActions/OutboundMailDetectsLogWriter.cs
    public interface IKseProductSpecificKscEventsNotifier
    {
        Enterprise.Ksc.Integration.Interfaces.Events.Kse.IKseKscEventSettingsFactory KscEventSettingsFactory { get; }
        void NotifyEvent(Enterprise.Ksc.Integration.Interfaces.Events.KscEvent kscEvent);
    }
}

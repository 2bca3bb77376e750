// Replacement for the product's licensing library: only the members this component calls, and a plain
// stand-in for the licence server that always refuses.
using Enterprise.Common.Licensing;
using Enterprise.Common.Localizing;
using Enterprise.Common.Logging;
using Enterprise.Eka.Interfaces.Licensing;

namespace Enterprise.Licensing
{
    public interface ILicensingStatusProvider
    {
        LicensingStatusInfo GetLicensingStatusInfo();
    }

    /// <summary>
    /// Plain stand-in for the licence server: no licence is ever functional here.
    /// </summary>
    public sealed class LicensingStatusProviderStandIn : ILicensingStatusProvider
    {
        public LicensingStatusInfo GetLicensingStatusInfo() => new LicensingStatusInfo { IsFunctional = false };
    }

    public static class LicenseLogHelper
    {
        public static void WriteToLog(IComponentLogger<LicensingEventType> componentLogger, LicensingStatusInfo licensingStatusInfo, IResourceProvider resourceProvider)
        {
            if (licensingStatusInfo.IsFunctional)
            {
                componentLogger.Write(resourceProvider.GetString("Licensing_Functional"), LicensingEventType.LicenseIsFunctional);
            }
            else
            {
                componentLogger.Write(resourceProvider.GetString("Licensing_NotFunctional"), LicensingEventType.LicenseIsNotFunctional);
            }
        }
    }
}

namespace Enterprise.Eka.Interfaces.Licensing
{
    public sealed class LicensingStatusInfo
    {
        public bool IsFunctional;
    }
}

namespace Enterprise.Common.Licensing
{
    public enum LicensingEventType { LicenseIsFunctional, LicenseIsNotFunctional }
}

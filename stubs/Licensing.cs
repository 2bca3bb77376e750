using System;
using System.Collections.Generic;
using System.IO;

namespace Enterprise.Licensing
{
    // used by: PreprocessFilters/LicenseBasedFilter.cs
    public interface ILicensingStatusProvider
    {
        Enterprise.Eka.Interfaces.Licensing.LicensingStatusInfo GetLicensingStatusInfo();
    }
    // used by: PreprocessFilters/LicenseBasedFilter.cs
    public static class LicenseLogHelper
    {
        public static void WriteToLog(Enterprise.Common.Logging.IComponentLogger<Enterprise.Common.Licensing.LicensingEventType> componentLogger, Enterprise.Eka.Interfaces.Licensing.LicensingStatusInfo licensingStatusInfo, Enterprise.Common.Localizing.IResourceProvider resourceProvider) { throw null; }
    }
}
namespace Enterprise.Eka.Interfaces.Licensing
{
    // used by: (other missing types only)
    public sealed class LicensingStatusInfo
    {
        public bool IsFunctional;
    }
}
namespace Enterprise.Common.Licensing
{
    // used by: PreprocessFilters/LicenseBasedFilter.cs
    public enum LicensingEventType { }
}

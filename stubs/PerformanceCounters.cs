using System;
using System.Collections.Generic;
using System.IO;

namespace Enterprise.Common.PerformanceCounters
{
    // used by: AntispamPerformanceCounterSet.cs
    public sealed class PerformanceCounterDescriptor
    {
        public PerformanceCounterDescriptor(string description, Func<Enterprise.Common.Localizing.IResourceProvider, string> descriptionGetter) { }
    }
}
namespace Common.PerformanceCounters
{
    // used by: AntispamMessageProcessorCore.cs
    public interface IPerformanceCounterRepository { }
    // used by: (other missing types only)
    public interface IPerformanceCounter
    {
        void Increment();
    }
    // used by: AntispamProcessor.cs
    public interface IPerformanceCounterRepositoryWithVerdicts<TVerdict>
    {
        IPerformanceCounter this[TVerdict verdict] { get; }
        IPerformanceCounter TimedOutScans { get; }
    }
    // used by: AntispamPerformanceCounterSet.cs
    public abstract class ProductFeaturePerformanceCounterSetWithVerdicts<TVerdict>
    {
        protected ProductFeaturePerformanceCounterSetWithVerdicts(
            Enterprise.Common.PerformanceCounters.PerformanceCounterDescriptor totalScanned,
            Enterprise.Common.PerformanceCounters.PerformanceCounterDescriptor scansPerSecond,
            Dictionary<TVerdict, Enterprise.Common.PerformanceCounters.PerformanceCounterDescriptor> verdictCounters,
            Enterprise.Common.PerformanceCounters.PerformanceCounterDescriptor timedOutScans,
            Enterprise.Common.PerformanceCounters.PerformanceCounterDescriptor averageScanningTime,
            Enterprise.Common.PerformanceCounters.PerformanceCounterDescriptor activeScanningThreads) { }
    }
}

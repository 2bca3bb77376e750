// Replacement for the product's performance counters library: only the members this component calls.
// The counters live in memory instead of in the operating system.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Enterprise.Common.Localizing;
using Enterprise.Common.PerformanceCounters;

namespace Enterprise.Common.PerformanceCounters
{
    public sealed class PerformanceCounterDescriptor
    {
        public PerformanceCounterDescriptor(string description, Func<IResourceProvider, string> descriptionGetter)
        {
            Description = description;
            DescriptionGetter = descriptionGetter;
        }

        public string Description { get; }

        public Func<IResourceProvider, string> DescriptionGetter { get; }
    }
}

namespace Common.PerformanceCounters
{
    /// <summary>
    /// The counters that every message processor keeps.
    /// </summary>
    public interface IPerformanceCounterRepository
    {
        IPerformanceCounter TotalScanned { get; }
        IPerformanceCounter ScansPerSecond { get; }
        IPerformanceCounter ActiveScanningThreads { get; }
    }

    public interface IPerformanceCounter
    {
        void Increment();
        void Decrement();
        long Value { get; }
    }

    public interface IPerformanceCounterRepositoryWithVerdicts<TVerdict>
    {
        IPerformanceCounter this[TVerdict verdict] { get; }
        IPerformanceCounter TimedOutScans { get; }
    }

    /// <summary>
    /// Describes the counters of one product feature: the common ones and one per verdict.
    /// </summary>
    public abstract class ProductFeaturePerformanceCounterSetWithVerdicts<TVerdict>
    {
        protected ProductFeaturePerformanceCounterSetWithVerdicts(
            PerformanceCounterDescriptor totalScanned,
            PerformanceCounterDescriptor scansPerSecond,
            Dictionary<TVerdict, PerformanceCounterDescriptor> verdictCounters,
            PerformanceCounterDescriptor timedOutScans,
            PerformanceCounterDescriptor averageScanningTime,
            PerformanceCounterDescriptor activeScanningThreads)
        {
            TotalScanned = totalScanned;
            ScansPerSecond = scansPerSecond;
            VerdictCounters = verdictCounters;
            TimedOutScans = timedOutScans;
            AverageScanningTime = averageScanningTime;
            ActiveScanningThreads = activeScanningThreads;
        }

        public PerformanceCounterDescriptor TotalScanned { get; }

        public PerformanceCounterDescriptor ScansPerSecond { get; }

        public IReadOnlyDictionary<TVerdict, PerformanceCounterDescriptor> VerdictCounters { get; }

        public PerformanceCounterDescriptor TimedOutScans { get; }

        public PerformanceCounterDescriptor AverageScanningTime { get; }

        public PerformanceCounterDescriptor ActiveScanningThreads { get; }
    }

    public sealed class PerformanceCounter : IPerformanceCounter
    {
        private long _value;

        public PerformanceCounter(PerformanceCounterDescriptor descriptor)
        {
            Descriptor = descriptor;
        }

        public PerformanceCounterDescriptor Descriptor { get; }

        public long Value => Interlocked.Read(ref _value);

        public void Increment() => Interlocked.Increment(ref _value);

        public void Decrement() => Interlocked.Decrement(ref _value);

        public override string ToString() => $"{Descriptor.Description}: {Value}";
    }

    /// <summary>
    /// Holds one counter for each descriptor of the set. A verdict that the set has no counter for
    /// throws KeyNotFoundException.
    /// </summary>
    public sealed class PerformanceCounterRepository<TVerdict> : IPerformanceCounterRepositoryWithVerdicts<TVerdict>, IPerformanceCounterRepository
    {
        private readonly Dictionary<TVerdict, PerformanceCounter> _verdictCounters;

        public PerformanceCounterRepository(ProductFeaturePerformanceCounterSetWithVerdicts<TVerdict> counterSet)
        {
            TotalScanned = new PerformanceCounter(counterSet.TotalScanned);
            ScansPerSecond = new PerformanceCounter(counterSet.ScansPerSecond);
            TimedOutScans = new PerformanceCounter(counterSet.TimedOutScans);
            ActiveScanningThreads = new PerformanceCounter(counterSet.ActiveScanningThreads);
            _verdictCounters = counterSet.VerdictCounters.ToDictionary(pair => pair.Key, pair => new PerformanceCounter(pair.Value));
        }

        public IPerformanceCounter this[TVerdict verdict] => _verdictCounters[verdict];

        public IPerformanceCounter TotalScanned { get; }

        public IPerformanceCounter ScansPerSecond { get; }

        public IPerformanceCounter TimedOutScans { get; }

        public IPerformanceCounter ActiveScanningThreads { get; }
    }
}

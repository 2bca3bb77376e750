using System;
using System.Collections.Generic;
using System.IO;

namespace Enterprise.Common.Threading
{
    // used by: ContentReputation/ContentReputationQuarantineRegistry.cs
    public interface ICancelableDelayedJob
    {
        void Cancel();
    }
    // used by: ContentReputation/ContentReputationQuarantineRegistry.cs
    public interface IDelayedJobExecuter
    {
        ICancelableDelayedJob StartPeriodicJob(TimeSpan interval, Action job);
    }
    // used by: ContentReputation/ContentReputationQuarantineRegistry.cs
    public sealed class SynchronizedObject<T>
    {
        public TResult ExecuteSynchronizedFunc<TResult>(Func<T, TResult> func) { throw null; }
    }
}
namespace Enterprise.Common.Threading.SynchronizedCollections
{
    // used by: ContentReputation/ContentReputationQuarantineRegistry.cs
    public sealed class SynchronizedDictionary<TKey, TValue>
    {
        public Enterprise.Common.Threading.SynchronizedObject<Dictionary<TKey, TValue>> SynchronizedObject;
        public int Count;
        public IEnumerable<TValue> Values;
        public bool Remove(TKey key) { throw null; }
        public bool TryGetValue(TKey key, out TValue value) { throw null; }
    }
}

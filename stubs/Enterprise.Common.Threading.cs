// Replacement for the product's threading library: only the members this component calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Enterprise.Common.Threading
{
    public interface ICancelableDelayedJob
    {
        void Cancel();
    }

    public interface IDelayedJobExecuter
    {
        ICancelableDelayedJob StartPeriodicJob(TimeSpan interval, Action job);
    }

    /// <summary>
    /// Runs periodic jobs on a timer; the first run comes one interval after the start.
    /// </summary>
    public sealed class DelayedJobExecuter : IDelayedJobExecuter
    {
        public ICancelableDelayedJob StartPeriodicJob(TimeSpan interval, Action job) =>
            new TimerJob(new Timer(_ => job(), null, interval, interval));

        private sealed class TimerJob : ICancelableDelayedJob
        {
            private readonly Timer _timer;

            public TimerJob(Timer timer)
            {
                _timer = timer;
            }

            public void Cancel() => _timer.Dispose();
        }
    }

    /// <summary>
    /// Lets one caller at a time work on the object.
    /// </summary>
    public sealed class SynchronizedObject<T>
    {
        private readonly T _value;

        public SynchronizedObject(T value)
        {
            _value = value;
        }

        public TResult ExecuteSynchronizedFunc<TResult>(Func<T, TResult> func)
        {
            lock (_value)
            {
                return func(_value);
            }
        }
    }
}

namespace Enterprise.Common.Threading.SynchronizedCollections
{
    public sealed class SynchronizedDictionary<TKey, TValue>
    {
        public SynchronizedObject<Dictionary<TKey, TValue>> SynchronizedObject { get; } = new SynchronizedObject<Dictionary<TKey, TValue>>(new Dictionary<TKey, TValue>());

        public int Count => SynchronizedObject.ExecuteSynchronizedFunc(dictionary => dictionary.Count);

        /// <summary>
        /// A copy, so the dictionary may change while the caller goes through it.
        /// </summary>
        public IEnumerable<TValue> Values => SynchronizedObject.ExecuteSynchronizedFunc(dictionary => dictionary.Values.ToArray());

        public bool Remove(TKey key) => SynchronizedObject.ExecuteSynchronizedFunc(dictionary => dictionary.Remove(key));

        public bool TryGetValue(TKey key, out TValue value)
        {
            var found = SynchronizedObject.ExecuteSynchronizedFunc(dictionary => (dictionary.TryGetValue(key, out var item), item));
            value = found.item;
            return found.Item1;
        }
    }
}

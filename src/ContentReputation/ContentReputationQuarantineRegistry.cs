/*
 * Keeps a capacity-limited, thread-synchronized table of content-reputation message records keyed
 * by quarantine id, each stamped with the UTC time it was added. The constructor starts a periodic
 * job that drops records older than the configured age, and Dispose cancels that job. Callers add
 * a record when a message is deferred, read it back to learn its current state, and remove it once
 * the message returns from quarantine. Adds and removals publish events to the reactive logger,
 * while the timed cleanup removes records without publishing anything.
 */
using System;
using System.Linq;
using Enterprise.Common;
using Enterprise.Common.Logging.Reactive;
using Enterprise.Common.Threading;
using Enterprise.Common.Threading.SynchronizedCollections;
using BusinessRules.Antispam.Logging;

namespace BusinessRules.Antispam.ContentReputation
{
    public sealed class ContentReputationQuarantineRegistry : IContentReputationQuarantineRegistry, IDisposable
    {
        /// <summary>
        /// Each key is the record's own QuarantineId, which lets ClearRegistry remove an item using
        /// only the record it holds.
        /// </summary>
        private readonly SynchronizedDictionary<Guid, RegistryItem> _quarantineRegistry =
            new SynchronizedDictionary<Guid, RegistryItem>();
        private readonly IReactiveEventPublisher<ContentReputationQuarantineRegistryEvents> _logger;
        private readonly ICurrentTimeProvider _currentTimeProvider;
        /// <summary>
        /// This is compared with the current count before every add, so a value of 0 makes every
        /// TryAddMessageRecord call return false.
        /// </summary>
        private readonly uint _maximumMessagesCount;
        private readonly TimeSpan _oldMessagesAge;
        private readonly ICancelableDelayedJob _registryClearingJob;

        public ContentReputationQuarantineRegistry(uint maximumMessagesCount, IReactiveEventPublisher<ContentReputationQuarantineRegistryEvents> logger, 
            ICurrentTimeProvider currentTimeProvider, IDelayedJobExecuter delayedJobExecuter,
            TimeSpan oldMessagesAge, TimeSpan registryClearingInterval)
        {
            _maximumMessagesCount = maximumMessagesCount;
            _logger = logger;
            _currentTimeProvider = currentTimeProvider;
            _oldMessagesAge = oldMessagesAge;
            // Started here, so clearing begins as soon as the object exists: ClearRegistry runs
            // once per registryClearingInterval until Dispose cancels the job.
            _registryClearingJob = delayedJobExecuter.StartPeriodicJob(registryClearingInterval, ClearRegistry);
        }

        public bool TryAddMessageRecord(MessageRecord messageRecord)
        {
            // The capacity check, the duplicate check and the insert all run inside one
            // synchronized call, so two concurrent adds cannot both pass the count test and exceed
            // the limit.
            var wasAdded = _quarantineRegistry.SynchronizedObject.ExecuteSynchronizedFunc(registry =>
            {
                // With a maximum of 3, a fourth add while 3 records are held returns false and
                // stores nothing; space frees up only through a removal or the age-based cleanup.
                if (registry.Count >= _maximumMessagesCount)
                {
                    return false;
                }
                
                // A QuarantineId that is already stored is reported through Guard.CheckFalse
                // before Add is reached.
                Guard.CheckFalse(registry.ContainsKey(messageRecord.QuarantineId), "Content reputation registry already contains message id: " + messageRecord.QuarantineId);
                registry.Add(messageRecord.QuarantineId, CreateRegistryItem(messageRecord));
                return true;
            });

            // The event is published after the synchronized call has returned, so the logger never
            // runs while the registry is locked.
            if (wasAdded)
            {
                _logger.Publish(ContentReputationQuarantineRegistryEvents.ContentReputationMessageAdded, messageRecord);
            }
            return wasAdded;
        }

        public void RemoveMessageRecord(Guid quarantineId)
        {
            // The removal event is published without checking whether the id was present, so an
            // unknown id still produces an event.
            _quarantineRegistry.Remove(quarantineId);
            _logger.Publish(ContentReputationQuarantineRegistryEvents.ContentReputationMessageRemoved, quarantineId);
        }

        public MessageRecord GetMessageRecord(Guid quarantineId)
        {
            // An unknown id returns the shared MessageRecord.CleanMessage rather than null, so
            // callers always get a record whose state they can switch on.
            if (!_quarantineRegistry.TryGetValue(quarantineId, out var registryItem))
            {
                return MessageRecord.CleanMessage;
            }
            return registryItem.MessageRecord;
        }

        public long GetMessageRecordsCount()
        {
            return _quarantineRegistry.Count;
        }

        public void Dispose()
        {
            _registryClearingJob.Cancel();
        }

        private RegistryItem CreateRegistryItem(MessageRecord messageRecord)
        {
            // Stamps the UTC time taken from the time provider, which is the value ClearRegistry
            // later measures age against.
            return new RegistryItem(messageRecord, _currentTimeProvider.GetCurrentUtcTime());
        }

        private void ClearRegistry()
        {
            // One timestamp is read for the whole pass, so every item is judged against the same
            // moment.
            var now = _currentTimeProvider.GetCurrentUtcTime();
        
            // The comparison is strict: with an age of 1 hour, an item added exactly 1 hour before
            // now stays, while an item added 1 hour and 1 second before now is removed.
            var oldItems = _quarantineRegistry.Values.Where(item => now - item.AddingTime > _oldMessagesAge);
            foreach (var item in oldItems)
            {
                _quarantineRegistry.Remove(item.MessageRecord.QuarantineId);
            }
        }

        private sealed class RegistryItem
        {
            public RegistryItem(MessageRecord messageRecord, DateTime addingTime)
            {
                MessageRecord = messageRecord;
                AddingTime = addingTime;
            }

            public MessageRecord MessageRecord { get; }
        
            public DateTime AddingTime { get; }
        }
    }
}

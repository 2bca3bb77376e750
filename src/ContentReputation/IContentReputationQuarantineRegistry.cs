/*
 * Keeps message records under quarantine IDs: adding reports whether it succeeded, and records can
 * be fetched, removed or counted.
 */
using System;

namespace BusinessRules.Antispam.ContentReputation
{
    public interface IContentReputationQuarantineRegistry
    {
        bool TryAddMessageRecord(MessageRecord messageRecord);

        void RemoveMessageRecord(Guid quarantineId);

        MessageRecord GetMessageRecord(Guid quarantineId);

        long GetMessageRecordsCount();
    }
}

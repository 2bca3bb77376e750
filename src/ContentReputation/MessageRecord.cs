/*
 * Holds one message's content reputation entry: its quarantine id, its processing state, and the
 * HELO domain and client address used to request a rescan. Only the state can be changed after
 * construction. A single shared Clean instance stands for any message with no record.
 */
using System;

namespace BusinessRules.Antispam.ContentReputation
{
    [Serializable]
    public sealed class MessageRecord
    {
        /// <summary>
        /// This one instance is handed out for every unknown id, so its MessageState must stay
        /// Clean; the service only reads its state.
        /// </summary>
        public static readonly MessageRecord CleanMessage = new MessageRecord(Guid.Empty, MessageState.Clean, string.Empty, string.Empty);
        
        private MessageRecord()
        {}

        public MessageRecord(Guid quarantineId, MessageState messageState, string heloDomain, string clientAddress)
        {
            QuarantineId = quarantineId;
            MessageState = messageState;
            HeloDomain = heloDomain;
            ClientAddress = clientAddress;
        }

        public Guid QuarantineId { get; private set; }
        
        public string HeloDomain { get; private set; }
        
        public string ClientAddress { get; private set; }
        
        /// <summary>
        /// Publicly settable, because the service advances the state in place as a message moves
        /// from defer to rescan.
        /// </summary>
        public MessageState MessageState { get; set; }

        public override string ToString()
        {
            return $"Quarantine Id={QuarantineId}; Message state={MessageState}";
        }
    }
}

// Replacement for the product's backup client interfaces: only the members this component calls.
using System;

namespace BackupServices.ClientFacade
{
    public enum VerdictCodes { Spam, ProbableSpam, Formal, Blacklisted, MassMail, Phishing }
}

namespace BackupServices.ClientFacade.QuarantineBackupMetadata
{
    public enum MetadataSource { Antispam, Desktop }

    public enum MetadataType { Message }

    public sealed class MessageBackupMetadata
    {
        public DateTime EngineDatabaseCreationTime { get; set; }
        public VerdictCodes Verdict { get; set; }
        public MetadataSource Source { get; set; }
        public string ObjectName { get; set; }
        public MetadataType Type { get; set; }
    }
}

using System;
using System.Collections.Generic;
using System.IO;

namespace BackupServices.ClientFacade
{
    // used by: Antiphishing/AntiphishingMessageScanContext.cs
    public enum VerdictCodes { Phishing }
}
namespace BackupServices.ClientFacade.QuarantineBackupMetadata
{
    // used by: Antiphishing/AntiphishingMessageScanContext.cs, AntispamMessageScanContext.cs, MessageScanContext.cs
    public enum MetadataSource { Antispam, Desktop }
    // used by: OnScanActions/MessageBackuper.cs
    public enum MetadataType { Message }
    // used by: (other missing types only)
    public sealed class MessageBackupMetadata
    {
        public DateTime EngineDatabaseCreationTime { get; set; }
        public BackupServices.ClientFacade.VerdictCodes Verdict { get; set; }
        public MetadataSource Source { get; set; }
        public string ObjectName { get; set; }
        public MetadataType Type { get; set; }
    }
}

using System;
using System.Collections.Generic;
using System.IO;

namespace Enterprise.ObjectStore
{
    // used by: Antiphishing/AntiphishingMessageScanContext.cs, AntispamMessageScanContext.cs, MessageScanContext.cs
    public interface IStoreObject : IDisposable
    {
        Guid Id { get; }
        Stream Stream { get; }
    }
    // used by: Antiphishing/AntiphishingMailCheckerStatusProvider.cs, Antiphishing/AntiphishingProcessor.cs, AntispamProcessor.cs
    public interface IObjectStore
    {
        IStoreObject CreateObject();
        IStoreObject OpenObject(Guid id);
        bool Contains(Guid id);
    }
}

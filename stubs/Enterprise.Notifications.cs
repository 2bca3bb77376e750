using System;
using System.Collections.Generic;
using System.IO;

namespace Enterprise.Notifications.Transformation
{
    // used by: OnScanActions/AntiphishingMessageProcessedEventLogNotifier.cs, OnScanActions/AntispamMessageProcessedEventLogNotifier.cs, OnScanActions/MessageProcessedEventLogNotifierBase.cs
    public interface ITemplateTransformer
    {
        string Transform(string template, object entityProvider);
    }
}

// Replacement for the product's interceptor context library: only the members this component calls,
// plus the property-set message that a transport interceptor host hands in.
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Emailing;
using Enterprise.Common.Kashell;
using Enterprise.Common.Mailing;

namespace InterceptorContext
{
    public interface IMessage
    {
        string Subject { get; set; }
        string From { get; }
        string To { get; }
        DateTime SubmitTime { get; }
        string[] GetAllRecipientEmailAddresses();
    }

    public interface ITransportMessage : IMessage
    {
        IEnumerable<MessageHeader> OriginalHeaders { get; }
    }

    public interface ISmtpTransportMessage : ITransportMessage
    {
        string SessionHelloDomain { get; }
        string GetSafeSessionClientAddress();
        void AddHeaders(params MessageHeader[] headers);
    }

    public interface IAntispamTransportMessage : ISmtpTransportMessage
    {
        string MessageId { get; }
        string Cc { get; }
        long Size { get; }
        string MimeHeaderFrom { get; }
        IEnumerable<MessageHeader> NewHeaders { get; }
        bool IsMessageFromQuarantine { get; }
        bool IsTrustedConnector { get; }
        MessageProperties.InterceptorType InterceptorType { get; }
        Guid[] ObjectStoredMailBodyIds { get; }
        AntispamMessageAttachment[] Attachments { get; }
        int GetScl();
        void SetScl(int scl);
        bool IsInternalOrigin();
        string[] GetAcceptedDomains();
    }

    /// <summary>
    /// The entry point that the transport interceptor calls for each message.
    /// </summary>
    public interface IAntispamTransportProcessor
    {
        Containers.AntispamTransportProcessorResult Process(Containers.AntispamTransportProcessorRequest processorRequest);
    }

    public enum FilterAction { Pass, Continue, RejectMessage, DoNothing, Quarantine, Delete }

    public enum InterceptorStatus { InterceptorFailed, Removed, BasesOutdated, SkippedAsTrusted, SkippedByIpWhitelist, SkippedFromScan, SkippedByProductSettings, LicenseError }

    public sealed class ProcessResult
    {
        public ProcessResult(KashellResult kashellResult, FilterAction filterAction, string description)
        {
            KashellResult = kashellResult;
            FilterAction = filterAction;
            Description = description;
        }

        public static ProcessResult Failed => new ProcessResult(KashellResult.Error, FilterAction.Pass, "Message processing failed");

        public static ProcessResult Default => new ProcessResult(KashellResult.Clean, FilterAction.Pass, string.Empty);

        public KashellResult KashellResult { get; }

        public FilterAction FilterAction { get; }

        public string Description { get; }

        public override string ToString() => $"{FilterAction} ({KashellResult}) {Description}".TrimEnd();
    }
}

namespace InterceptorContext.MessageProperties
{
    public enum InterceptorType { Smtp, Routing, OutboundTransport }

    /// <summary>
    /// The message as the interceptor describes it: a property set keyed by the member names of
    /// <see cref="IAntispamTransportMessage"/> ("Recipients" and "SessionClientAddress" for the
    /// envelope). A missing property reads as its empty value. Changes made while the message is
    /// processed are kept apart, so the changed property set can report them.
    /// </summary>
    public sealed class AntispamTransportMessageProperties : IAntispamTransportMessage
    {
        private readonly IDictionary<string, object> _propertySet;
        private readonly List<MessageHeader> _newHeaders = new List<MessageHeader>();

        public AntispamTransportMessageProperties(object propertySet)
        {
            _propertySet = (IDictionary<string, object>)propertySet;
            Subject = Get("Subject", string.Empty);
        }

        public string Subject { get; set; }

        public int? ChangedScl { get; private set; }

        public string From => Get("From", string.Empty);

        public string To => Get("To", string.Empty);

        public string Cc => Get("Cc", string.Empty);

        public string MessageId => Get("MessageId", string.Empty);

        public string MimeHeaderFrom => Get("MimeHeaderFrom", string.Empty);

        public DateTime SubmitTime => Get("SubmitTime", DateTime.MinValue);

        public long Size => Get("Size", 0L);

        public string SessionHelloDomain => Get<string>("SessionHelloDomain", null);

        public bool IsMessageFromQuarantine => Get("IsMessageFromQuarantine", false);

        public bool IsTrustedConnector => Get("IsTrustedConnector", false);

        public InterceptorType InterceptorType => Get("InterceptorType", InterceptorType.Smtp);

        public Guid[] ObjectStoredMailBodyIds => Get("ObjectStoredMailBodyIds", new Guid[0]);

        public AntispamMessageAttachment[] Attachments => Get("Attachments", new AntispamMessageAttachment[0]);

        public IEnumerable<MessageHeader> OriginalHeaders => Get("OriginalHeaders", new MessageHeader[0]);

        public IEnumerable<MessageHeader> NewHeaders => _newHeaders;

        public string[] GetAllRecipientEmailAddresses() => Get("Recipients", new string[0]);

        /// <summary>
        /// Never null: a message without a known client address gives an empty string.
        /// </summary>
        public string GetSafeSessionClientAddress() => Get("SessionClientAddress", string.Empty);

        public void AddHeaders(params MessageHeader[] headers) => _newHeaders.AddRange(headers);

        public int GetScl() => ChangedScl ?? Get("Scl", 0);

        public void SetScl(int scl) => ChangedScl = scl;

        public bool IsInternalOrigin() => Get("IsInternalOrigin", false);

        public string[] GetAcceptedDomains() => Get("AcceptedDomains", new string[0]);

        public override string ToString() => $"Id = {MessageId}; From = {From}; Subject = '{Subject}'";

        private T Get<T>(string name, T defaultValue) =>
            _propertySet.TryGetValue(name, out var value) && value != null ? (T)value : defaultValue;

        internal bool IsSubjectChanged => Subject != Get("Subject", string.Empty);
    }

    /// <summary>
    /// The properties that processing changed, under the same names as in the request's property
    /// set: "Subject", "NewHeaders" and "Scl", each present only when it changed.
    /// </summary>
    public sealed class AntispamTransportMessageChangedPropertySet
    {
        public AntispamTransportMessageChangedPropertySet(AntispamTransportMessageProperties properties)
        {
            if (properties.IsSubjectChanged)
            {
                Properties["Subject"] = properties.Subject;
            }

            if (properties.NewHeaders.Any())
            {
                Properties["NewHeaders"] = properties.NewHeaders.ToArray();
            }

            if (properties.ChangedScl.HasValue)
            {
                Properties["Scl"] = properties.ChangedScl.Value;
            }
        }

        public IDictionary<string, object> Properties { get; } = new Dictionary<string, object>();
    }
}

namespace InterceptorContext.Containers
{
    public sealed class AntispamTransportProcessorRequest
    {
        public object PropertySet { get; set; }

        public Guid ContentId { get; set; }
    }

    public sealed class AntispamTransportProcessorResult
    {
        public AntispamTransportProcessorResult(ProcessResult processResult, MessageProperties.AntispamTransportMessageChangedPropertySet changedPropertySet)
        {
            ProcessResult = processResult;
            ChangedPropertySet = changedPropertySet;
        }

        public ProcessResult ProcessResult { get; }

        public MessageProperties.AntispamTransportMessageChangedPropertySet ChangedPropertySet { get; }
    }
}

namespace InterceptorContext.ContentReputation
{
    /// <summary>
    /// The question that the SMTP interceptor asks about a deferred message when it comes back.
    /// </summary>
    public interface IContentReputationService
    {
        MessageContentReputationAnalyzingResult AnalyzeMessageContentReputation(Guid quarantineId);
    }

    public enum MessageContentReputationAction { Skip, Defer, Rescan }

    public sealed class MessageContentReputationAnalyzingResult
    {
        private MessageContentReputationAnalyzingResult(MessageContentReputationAction action, TimeSpan deferPeriod, string heloDomain, string clientAddress)
        {
            Action = action;
            DeferPeriod = deferPeriod;
            HeloDomain = heloDomain;
            ClientAddress = clientAddress;
        }

        public MessageContentReputationAction Action { get; }

        public TimeSpan DeferPeriod { get; }

        public string HeloDomain { get; }

        public string ClientAddress { get; }

        public static MessageContentReputationAnalyzingResult CreateToSkipMessage() =>
            new MessageContentReputationAnalyzingResult(MessageContentReputationAction.Skip, TimeSpan.Zero, null, null);

        public static MessageContentReputationAnalyzingResult CreateToDeferMessage(TimeSpan deferPeriod) =>
            new MessageContentReputationAnalyzingResult(MessageContentReputationAction.Defer, deferPeriod, null, null);

        public static MessageContentReputationAnalyzingResult CreateToRescanMessage(string heloDomain, string clientAddress) =>
            new MessageContentReputationAnalyzingResult(MessageContentReputationAction.Rescan, TimeSpan.Zero, heloDomain, clientAddress);

        public override string ToString() =>
            Action == MessageContentReputationAction.Defer ? $"Defer for {DeferPeriod}"
            : Action == MessageContentReputationAction.Rescan ? $"Rescan (HELO {HeloDomain}, client {ClientAddress})"
            : "Skip";
    }
}

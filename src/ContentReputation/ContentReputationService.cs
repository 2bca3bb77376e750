/*
 * Decides how messages that antispam scanning marks for quarantine take part in content
 * reputation, and writes the matching statistics. When a new message is suggested for quarantine,
 * it gets a fresh quarantine id header and a Defer record in the registry. A later
 * AnalyzeMessageContentReputation call on that id first asks for a defer and then for a rescan.
 * When the message comes back from quarantine, the id is read from its headers and the record is
 * removed. If the switcher reports the feature as off, messages are skipped or passed and nothing
 * is recorded.
 */
using System;
using System.Linq;
using AntispamTransportInterceptorContext;
using Common.Emailing;
using Configuration.SecurityForExchange.Antispam.Modes.Contracts;
using InterceptorContext;
using InterceptorContext.ContentReputation;
using BusinessRules.Antispam.Statistics;

namespace BusinessRules.Antispam.ContentReputation
{
    public sealed class ContentReputationService : IContentReputationServiceImplementation, IContentReputationService, IAntispamMessageProcessorOnMessageScannedHandler
    {
        private readonly IContentReputationQuarantineRegistry _quarantineRegistry;
        private readonly IAntispamStatisticsWriter _antispamStatisticsWriter;
        private readonly IContentReputationSwitcher _contentReputationSwitcher;

        public ContentReputationService(IContentReputationQuarantineRegistry quarantineRegistry, 
            IAntispamStatisticsWriter antispamStatisticsWriter,
            IContentReputationSwitcher contentReputationSwitcher)
        {
            _quarantineRegistry = quarantineRegistry;
            _antispamStatisticsWriter = antispamStatisticsWriter;
            _contentReputationSwitcher = contentReputationSwitcher;
            // Messages are deferred for 30 minutes by default; the public setter can change this,
            // but only this class reads the value.
            DeferPeriod = TimeSpan.FromMinutes(30);
        }

        public TimeSpan DeferPeriod { private get; set; }

        public MessageContentReputationAnalyzingResult AnalyzeMessageContentReputation(Guid quarantineId)
        {
            if (!_contentReputationSwitcher.IsContentReputationEnabled)
            {
                return MessageContentReputationAnalyzingResult.CreateToSkipMessage();
            }

            var messageRecord = _quarantineRegistry.GetMessageRecord(quarantineId);
            // Each record moves through Defer, then PendingRescan, then WasRescanned, one step per
            // call, so two calls return first a defer and then a rescan carrying the stored HELO
            // domain and client address.
            switch (messageRecord.MessageState)
            {
                case MessageState.Clean:
                    return MessageContentReputationAnalyzingResult.CreateToSkipMessage();
                case MessageState.Defer:
                    // With the registry shown, the record returned is the stored instance itself,
                    // so this state change is what the next call for the same id sees.
                    messageRecord.MessageState = MessageState.PendingRescan;
                    return MessageContentReputationAnalyzingResult.CreateToDeferMessage(DeferPeriod);
                case MessageState.PendingRescan:
                    messageRecord.MessageState = MessageState.WasRescanned;
                    return MessageContentReputationAnalyzingResult.CreateToRescanMessage(messageRecord.HeloDomain, messageRecord.ClientAddress);
                // Any other state, including WasRescanned, reaches this branch and throws, so a
                // third analysis of the same id fails.
                default:
                    throw new Enterprise.Common.InvalidEnumValueException(messageRecord.MessageState);
            }
        }

        public void OnMessageScanned(AntispamCompositeScanContext antispamCompositeScanContext)
        {
            // The action is decided before statistics are written, because WriteStatistics counts
            // a deferred message differently from a passed one.
            var result = ProcessAndGetMessageAction(antispamCompositeScanContext);
            WriteStatistics(antispamCompositeScanContext, result);
        }

        private void WriteStatistics(AntispamCompositeScanContext antispamCompositeScanContext, MessageProcessingAction messageAction)
        {
            // A deferred message gets only the deferred-message statistic; a scan verdict is
            // written only when the message is passed.
            switch (messageAction)
            {
                case MessageProcessingAction.MessageShouldBeDeferred:
                    _antispamStatisticsWriter.WriteStatisticsForDeferredMessage();
                    break;
                case MessageProcessingAction.MessageShouldBePassed:
                    // Cytazo phishing adds an extra KSN_PHISHING entry. Otherwise Cytazo spam adds
                    // KSN_SPAM unless the verdict is PHISHING. For example, Cytazo spam with
                    // verdict SPAM writes KSN_SPAM and then SPAM.
                    if (antispamCompositeScanContext.IsPhishingDetectedByCytazo)
                    {
                        _antispamStatisticsWriter.WriteStatisticsForScannedMessage(AntispamVerdictForStatistics.KSN_PHISHING, 
                            antispamCompositeScanContext.Message.Size);
                    }
                    else if (antispamCompositeScanContext.IsSpamDetectedByCytazo 
                        && antispamCompositeScanContext.VerdictForStatistics != AntispamVerdictForStatistics.PHISHING)
                    {
                        _antispamStatisticsWriter.WriteStatisticsForScannedMessage(AntispamVerdictForStatistics.KSN_SPAM,
                            antispamCompositeScanContext.Message.Size);
                    }
                    _antispamStatisticsWriter.WriteStatisticsForScannedMessage(antispamCompositeScanContext.VerdictForStatistics, antispamCompositeScanContext.Message.Size);
                    break;
            }
        }

        private MessageProcessingAction ProcessAndGetMessageAction(AntispamCompositeScanContext messageScanContext)
        {
            if (!_contentReputationSwitcher.IsContentReputationEnabled)
            {
                return MessageProcessingAction.MessageShouldBePassed;
            }

            var message = messageScanContext.Message;

            // Only a fresh message that scanning suggests quarantining can be deferred; a message
            // returning from quarantine takes the removal branch instead.
            if (!message.IsMessageFromQuarantine && messageScanContext.IsQuarantineSuggested)
            {
                var wasDeferred = TryAddNewMessageToContentReputation(message);
                // When the registry is full, the add fails and the message is passed, although the
                // quarantine id header has already been added.
                if (wasDeferred)
                {
                    return MessageProcessingAction.MessageShouldBeDeferred;
                }
            }
            else if (message.IsMessageFromQuarantine)
            {
                RemoveRescannedMessageFromContentReputation(message);
            }

            return MessageProcessingAction.MessageShouldBePassed;
        }

        private void RemoveRescannedMessageFromContentReputation(ITransportMessage message)
        {
            // When the header appears more than once, the last value is used. Last() throws
            // InvalidOperationException if the header is missing, and new Guid throws
            // FormatException if the value is not a GUID.
            var quarantineId = message.OriginalHeaders
                .Where(header => header.Name == "X-KSE-QuarantineId")
                .Select(header => header.Value)
                .Last();
        
            _quarantineRegistry.RemoveMessageRecord(new Guid(quarantineId));
        }

        private bool TryAddNewMessageToContentReputation(ISmtpTransportMessage message)
        {
            var quarantineId = Guid.NewGuid();
            // The header carries the new id with the message, so when it returns from quarantine
            // RemoveRescannedMessageFromContentReputation can find its record.
            message.AddHeaders(new MessageHeader {Name = "X-KSE-QuarantineId", Value = quarantineId.ToString()});

            var messageRecord = new MessageRecord(
                quarantineId, 
                MessageState.Defer, 
                message.SessionHelloDomain ?? string.Empty, 
                message.GetSafeSessionClientAddress());

            return _quarantineRegistry.TryAddMessageRecord(messageRecord);
        }

        private enum MessageProcessingAction
        {
            MessageShouldBeDeferred,
            MessageShouldBePassed
        }
    }
}

/*
 * Adds the configured prefix to the subject of a message whose verdict calls for one, and then
 * writes a subject-modified event. It does nothing when the verdict's action has no prefix, or
 * when the message is a routing outbound detection and silent outbound detection is on.
 */
using Configuration.SecurityForExchange.Antispam.BusinessRules;
using Enterprise.Common.Logging;
using InterceptorContext;

namespace BusinessRules.Antispam.OnScanActions
{
    public sealed class MessageSubjectModifier<TScanResult>
    {
        private readonly IAntispamConfigurationProvider _antispamConfigurationProvider;
        private readonly IComponentLogger<AntispamMessagePostProcessorsEvents> _reactiveTestsLogger;

        public MessageSubjectModifier(IAntispamConfigurationProvider antispamConfigurationProvider, 
            IComponentLogger<AntispamMessagePostProcessorsEvents> reactiveTestsLogger)
        {
            _antispamConfigurationProvider = antispamConfigurationProvider;
            _reactiveTestsLogger = reactiveTestsLogger;
        }

        public void OnMessageScanned(MessageScanContext<IAntispamTransportMessage, TScanResult> messageScanContext)
        {
            var antispamVerdict = messageScanContext.GetAntispamVerdict();

            var antispamAction = _antispamConfigurationProvider.GetActionFor(antispamVerdict);

            if (!antispamAction.AddSubjectPrefix)
                return;

            // Silent outbound detection suppresses the prefix only for routing detections that did
            // not come from quarantine; other messages are still marked.
            if (messageScanContext.MessageIsNotFromQuarantineAndHasDetectOnRouting()
                && _antispamConfigurationProvider.IsSilentOutboundAntispamDetectionEnabled)
                return;

            // The check is a case-sensitive substring match, so with prefix "[SPAM]" the subject
            // "Hi" becomes "[SPAM]Hi", a later pass leaves it unchanged, and "[spam]Hi" would
            // still be prefixed.
            if (messageScanContext.Message.Subject.Contains(antispamAction.SubjectPrefix) == false)
                messageScanContext.Message.Subject = antispamAction.SubjectPrefix + messageScanContext.Message.Subject;

            // The event is written even when the subject already contained the prefix and was left
            // unchanged.
            _reactiveTestsLogger.Write(AntispamMessagePostProcessorsEvents.MessageSubjectWasModified);
        }
    }
}

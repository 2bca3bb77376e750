/*
 * Skips scanning for messages whose sender matches the sender whitelist. It checks both the
 * envelope sender and the MIME From header. A whitelisted message raises a test event, and the
 * filter adds a status header saying it was skipped from scanning. Every message handled also
 * produces a statistics entry with the not-detected verdict and its size.
 */
using BusinessRules.Antispam.Statistics;
using Common.Emailing;
using Enterprise.Common.Logging;
using Enterprise.Common.Mailing;
using Enterprise.Common.Utilities;
using Enterprise.Statistics.Schema;
using InterceptorContext;
using System;
using BusinessRules.Scanning;
using BusinessRules.Scanning.Logging;

namespace BusinessRules.Antispam.PreprocessFilters
{
    public sealed class SenderAddressBasedFilter : PreprocessFilter<IAntispamTransportMessage>, IAntispamPreprocessFilter
    {
        /// <summary>
        /// Holds the whitelist; a match on either of the two sender values is enough to skip.
        /// </summary>
        private readonly IEmailAddressListMatcher _whitelistSenderAddressListMatcher;
        private readonly string _interceptorStatusHeaderName;
        private readonly IComponentLogger<MessageFilterEvents> _reactiveTestsLogger;
        private readonly Func<IStatisticsComponentDataSink> _statisticsComponentDataSink;
        private readonly IAntispamStatisticsComponentDataFactory _statisticsComponentDataFactory;

        public SenderAddressBasedFilter(IFilterLogger<IAntispamTransportMessage> logger,
            IEmailAddressListMatcher whitelistSenderAddressListMatcher,
            string interceptorStatusHeaderName,
            IComponentLogger<MessageFilterEvents> reactiveTestsLogger,
            Func<IStatisticsComponentDataSink> statisticsComponentDataSink,
            IAntispamStatisticsComponentDataFactory statisticsComponentDataFactory)
            : base(logger)
        {
            _whitelistSenderAddressListMatcher = whitelistSenderAddressListMatcher;
            _reactiveTestsLogger = reactiveTestsLogger;
            _statisticsComponentDataSink = statisticsComponentDataSink;
            _statisticsComponentDataFactory = statisticsComponentDataFactory;
            _interceptorStatusHeaderName = interceptorStatusHeaderName;
        }

        /// <summary>
        /// Statistics are written after base handling for each message, matched or not.
        /// </summary>
        public override void Handle(IAntispamTransportMessage message)
        {
            base.Handle(message);

            _statisticsComponentDataSink()
                .PutData(GetStatisticsComponentData(message));
        }

        /// <summary>
        /// AnyMatches receives both sender forms, so a message whose MIME From is whitelisted is
        /// skipped even when the envelope sender is not.
        /// </summary>
        protected override bool MustMessageBeSkipped(IAntispamTransportMessage message)
        {
            if (_whitelistSenderAddressListMatcher.AnyMatches(message.From, message.MimeHeaderFrom))
            {
                // The test event is written only on a match, just before the skip result is
                // returned.
                _reactiveTestsLogger.Write(MessageFilterEvents.MessageAddressesAreWhiteListed);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Adds the skipped-from-scan status value under the configured header name.
        /// </summary>
        protected override void UpdateProperties(IAntispamTransportMessage message)
        {
            message.AddHeaders(new MessageHeader
            {
                Name = _interceptorStatusHeaderName,
                Value = InterceptorStatus.SkippedFromScan.TryGet()
            });
        }

        /// <summary>
        /// Always uses the not-detected verdict, because this filter makes no spam verdict of its
        /// own.
        /// </summary>
        private AntispamStatisticsComponentData GetStatisticsComponentData(
            IAntispamTransportMessage message) 
            => _statisticsComponentDataFactory.CreateAntispamStatisticsComponentData(
                AntispamVerdictForStatistics.JALSANOR_STATUS_NOT_DETECTED, (int) message.Size);
    }
}

/*
 * Excludes messages addressed only to a postmaster recipient, when the advanced setting for
 * postmaster exclusion is on. It plugs into the generic recipient-address filter by overriding its
 * whitelist check. After the base handling of each message, it records a statistics entry with the
 * not-detected verdict and the message size.
 */
using Enterprise.Common.ExtensionAlgorithms;
using InterceptorContext;
using System;
using System.Linq;
using BusinessRules.Antispam.Statistics;
using BusinessRules.Scanning;
using BusinessRules.Scanning.Logging;
using Enterprise.Common.Logging;
using Enterprise.Statistics.Schema;

namespace BusinessRules.Antispam.PreprocessFilters
{
    public sealed class PostmasterFilter : BusinessRules.Scanning.RecipientAddressBasedFilter<IAntispamTransportMessage>,
        IAntispamPreprocessFilter
    {
        /// <summary>
        /// Compared case-insensitively, both alone and as the local part of an address.
        /// </summary>
        private const string PostmasterAccountName = "postmaster";

        private readonly IAntispamConfigurationProvider _antispamConfigurationProvider;
        private readonly Func<IStatisticsComponentDataSink> _statisticsComponentDataSink;
        private readonly IAntispamStatisticsComponentDataFactory _statisticsComponentDataFactory;

        public PostmasterFilter(
            IFilterLogger<IAntispamTransportMessage> filterlogger,
            IAntispamConfigurationProvider antispamConfigurationProvider,
            IComponentLogger logger,
            IComponentLogger<MessageFilterEvents> reactiveTestsLogger,
            string interceptorStatusHeaderName,
            Func<IStatisticsComponentDataSink> statisticsComponentDataSink,
            IAntispamStatisticsComponentDataFactory statisticsComponentDataFactory)
            : base(filterlogger, logger, reactiveTestsLogger, interceptorStatusHeaderName)
        {
            _antispamConfigurationProvider = antispamConfigurationProvider;
            _statisticsComponentDataSink = statisticsComponentDataSink;
            _statisticsComponentDataFactory = statisticsComponentDataFactory;
        }

        /// <summary>
        /// Statistics are recorded after base handling for every message passed to Handle, whether
        /// it was excluded or not.
        /// </summary>
        public override void Handle(IAntispamTransportMessage message)
        {
            base.Handle(message);

            _statisticsComponentDataSink()
                .PutData(_statisticsComponentDataFactory
                    .CreateAntispamStatisticsComponentData(AntispamVerdictForStatistics.JALSANOR_STATUS_NOT_DETECTED,
                        (int) message.Size));
        }

        /// <summary>
        /// Overrides the whitelist check so that only a lone postmaster recipient counts as
        /// whitelisted.
        /// </summary>
        protected override bool AreAllRecipientsWhiteListed(IAntispamTransportMessage message)
        {
            // With the setting off, no message is treated as postmaster-only.
            if (!_antispamConfigurationProvider.AdvancedSettings.EnablePostmasterAddressExclusion)
            {
                return false;
            }

            var recipients = message.GetAllRecipientEmailAddresses();

            // Exactly one recipient is required, so a message to two postmaster addresses still
            // returns false.
            return recipients.Length == 1 &&
                   IsPostmasterAddress(recipients.Single(), message.GetAcceptedDomains());
        }

        /// <summary>
        /// The prefix test rejects most addresses cheaply before the full comparisons.
        /// </summary>
        private static bool IsPostmasterAddress(string recipient, string[] acceptedDomains)
        {
            if (!recipient.StartsWith(PostmasterAccountName, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            // Matches a bare postmaster, or postmaster@ followed by one of the accepted domains.
            // Given accepted domain D, "Postmaster@D" matches. "postmasters@D" passes the prefix
            // test but fails both comparisons.
            return recipient.EqualsIgnoreCase(PostmasterAccountName) ||
                   acceptedDomains.Any(domain => recipient.EqualsIgnoreCase($"{PostmasterAccountName}@{domain}"));
        }
    }
}

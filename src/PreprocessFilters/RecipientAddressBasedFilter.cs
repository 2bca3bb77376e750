/*
 * Applies the configured antispam recipient whitelist to the generic recipient-address filter. It
 * loads the list at construction and again whenever the configuration raises its whitelist-changed
 * event. After base handling of each message, it records a statistics entry with the not-detected
 * verdict and the message size.
 */
using System;
using BusinessRules.Antispam.Statistics;
using BusinessRules.Scanning;
using BusinessRules.Scanning.Logging;
using Enterprise.Common;
using Enterprise.Common.Logging;
using Enterprise.Statistics.Schema;
using InterceptorContext;

namespace BusinessRules.Antispam.PreprocessFilters
{
    public sealed class RecipientAddressBasedFilter : BusinessRules.Scanning.RecipientAddressBasedFilter<IAntispamTransportMessage>,
        IAntispamPreprocessFilter
    {
        private readonly IAntispamConfigurationProvider _antispamConfigurationProvider;
        private readonly Func<IStatisticsComponentDataSink> _statisticsComponentDataSink;
        private readonly IAntispamStatisticsComponentDataFactory _statisticsComponentDataFactory;

        public RecipientAddressBasedFilter(
            IFilterLogger<IAntispamTransportMessage> filterlogger,
            IComponentLogger logger,
            IComponentLogger<MessageFilterEvents> reactiveTestsLogger,
            IAntispamConfigurationProvider antispamConfigurationProvider,
            string interceptorStatusHeaderName,
            Func<IStatisticsComponentDataSink> statisticsComponentDataSink,
            IAntispamStatisticsComponentDataFactory statisticsComponentDataFactory)
            : base(filterlogger, logger, reactiveTestsLogger, interceptorStatusHeaderName)
        {
            _antispamConfigurationProvider = antispamConfigurationProvider;
            _statisticsComponentDataSink = statisticsComponentDataSink;
            _statisticsComponentDataFactory = statisticsComponentDataFactory;

            // The handler is wrapped by Weak.Action before subscribing, so later configuration
            // changes reload the list through the same method.
            _antispamConfigurationProvider.OnRecipientAddressWhiteListChanged +=
                Weak.Action(SetRecipientAddressWhiteList);

            // The event covers only later changes, so the current list is applied once here to
            // make the filter usable right after construction.
            SetRecipientAddressWhiteList();
        }

        /// <summary>
        /// Statistics are written after base handling for every message given to Handle, with the
        /// size cast to int.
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
        /// Copies the current whitelist from configuration into the base filter.
        /// </summary>
        private void SetRecipientAddressWhiteList()
        {
            SetRecipientAddressWhiteList(_antispamConfigurationProvider.AntispamReceiversWhiteList);
        }
    }
}

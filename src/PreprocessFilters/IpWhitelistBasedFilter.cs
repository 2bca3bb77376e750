/*
 * Skips antispam for messages whose session client address matches the IP whitelist. A match also
 * logs a whitelist-hit event and stamps a SkippedByIpWhitelist status header. Every call of Handle
 * runs the base handling first and then writes a NOT_DETECTED statistics record. The statistics
 * sink is obtained through the delegate on each call.
 */
using System;
using BusinessRules.Antispam.AddressMatching;
using BusinessRules.Antispam.Statistics;
using BusinessRules.Scanning;
using BusinessRules.Scanning.Logging;
using Common.Emailing;
using Enterprise.Common.Logging;
using Enterprise.Common.Utilities;
using Enterprise.Statistics.Schema;
using InterceptorContext;

namespace BusinessRules.Antispam.PreprocessFilters
{
	public sealed class IpWhitelistBasedFilter : PreprocessFilter<IAntispamTransportMessage>, IAntispamPreprocessFilter
	{
		private readonly IIpAddressListMatcher _ipAddressWhitelistMatcher;
		private readonly string _interceptorStatusHeaderName;
		/// <summary>
		/// Receives one event per whitelist match, written inside MustMessageBeSkipped.
		/// </summary>
		private readonly IComponentLogger<MessageFilterEvents> _reactiveTestsLogger;
		private readonly Func<IStatisticsComponentDataSink> _statisticsComponentDataSink;
		private readonly IAntispamStatisticsComponentDataFactory _statisticsComponentDataFactory;

		public IpWhitelistBasedFilter(IFilterLogger<IAntispamTransportMessage> logger, IIpAddressListMatcher ipAddressWhitelistMatcher, string interceptorStatusHeaderName, IComponentLogger<MessageFilterEvents> reactiveTestsLogger, Func<IStatisticsComponentDataSink> statisticsComponentDataSink, IAntispamStatisticsComponentDataFactory statisticsComponentDataFactory)
			: base(logger)
		{
			_statisticsComponentDataSink = statisticsComponentDataSink;
			_statisticsComponentDataFactory = statisticsComponentDataFactory;
			_ipAddressWhitelistMatcher = ipAddressWhitelistMatcher;
			_interceptorStatusHeaderName = interceptorStatusHeaderName;
			_reactiveTestsLogger = reactiveTestsLogger;
		}

		/// <summary>
		/// The statistics record is written after base.Handle returns normally, on every call of
		/// Handle, and the message size is narrowed to int.
		/// </summary>
		public override void Handle(IAntispamTransportMessage message)
		{
			base.Handle(message);
			_statisticsComponentDataSink().PutData(_statisticsComponentDataFactory.CreateAntispamStatisticsComponentData(AntispamVerdictForStatistics.JALSANOR_STATUS_NOT_DETECTED, (int)message.Size));
		}

		protected override bool MustMessageBeSkipped(IAntispamTransportMessage message)
		{
			// Uses the safe accessor for the session client address, the same one the antispam
			// envelope uses.
			var mustBeSkipped = _ipAddressWhitelistMatcher.AnyMatches(message.GetSafeSessionClientAddress());

			if (mustBeSkipped)
			{
				_reactiveTestsLogger.Write(MessageFilterEvents.ExplicitWhitelistHit);
			}

			return mustBeSkipped;
		}

		protected override void UpdateProperties(IAntispamTransportMessage message)
		{
			// Adds a single header whose value is the description text of SkippedByIpWhitelist.
			message.AddHeaders(new[] { new MessageHeader { Name = _interceptorStatusHeaderName, Value = EnumDescription.TryGet(InterceptorStatus.SkippedByIpWhitelist) } });
		}
	}
}

/*
 * Decides whether antispam skips a message, in each of the outbound-protection modes the base
 * class distinguishes. Trusted sources get special handling: a TRUSTED statistics record is
 * written through a sink obtained from the factory delegate on each use, and the message is
 * stamped with a SkippedAsTrusted status header. In both modes, a skip caused by trust triggers
 * that handling before true is returned.
 */
using System;
using BusinessRules.Antispam.Statistics;
using BusinessRules.Scanning.AcceptedDomains;
using BusinessRules.Scanning.Logging;
using Common.Emailing;
using Enterprise.Common.Utilities;
using Enterprise.Statistics.Schema;
using InterceptorContext;

namespace BusinessRules.Antispam.PreprocessFilters
{
	public class AntispamOutboundFilter : OutboundFilterBase
	{
		private readonly TrustedMessageChecker _trustedMessageChecker;
		private readonly string _interceptorStatusHeaderName;
		private readonly IAntispamStatisticsComponentDataFactory _statisticsComponentDataFactory;
		private readonly Func<IStatisticsComponentDataSink> _statisticsComponentDataSink;

		public AntispamOutboundFilter(
			IFilterLogger<IAntispamTransportMessage> logger,
			IAcceptedDomainsProvider acceptedDomainsProvider,
			IAntispamConfigurationProvider antispamConfigurationProvider,
			TrustedMessageChecker trustedMessageChecker,
			string interceptorStatusHeaderName,
			IAntispamStatisticsComponentDataFactory statisticsComponentDataFactory,
			Func<IStatisticsComponentDataSink> statisticsComponentDataSink)
			: base(logger, acceptedDomainsProvider, antispamConfigurationProvider)
		{
			_trustedMessageChecker = trustedMessageChecker;
			_interceptorStatusHeaderName = interceptorStatusHeaderName;
			_statisticsComponentDataFactory = statisticsComponentDataFactory;
			_statisticsComponentDataSink = statisticsComponentDataSink;
		}

		/// <summary>
		/// With outbound protection off, only trusted-source messages are skipped. All others go on
		/// to scanning.
		/// </summary>
		protected override bool MustMessageBeSkippedWhenOutboundMailProtectionDisabled(IAntispamTransportMessage message)
		{
			if (_trustedMessageChecker.IsTrustedSource(message))
			{
				ProcessTrustedMessage(message);

				return true;
			}

			return false;
		}

		/// <summary>
		/// The rules in order are: quarantine messages are scanned, and outbound messages on the
		/// routing interceptor are scanned. SMTP messages of non-internal origin are skipped only
		/// if trusted. Everything else is skipped, for example internal-origin mail on SMTP, or
		/// routing mail whose recipients are all internal.
		/// </summary>
		protected override bool MustMessageBeSkippedWhenOutboundMailProtectionEnabled(IAntispamTransportMessage message)
		{
			if (message.IsMessageFromQuarantine)
			{
				return false;
			}

			if (MessageIsOutboundOnRouting(message))
			{
				return false;
			}

			var isOutboundOnSmtpInterceptor = message.InterceptorType == MessageProperties.InterceptorType.Smtp && !message.IsInternalOrigin();

			if (isOutboundOnSmtpInterceptor)
			{
				var skipBecauseIsTrusted = _trustedMessageChecker.IsTrustedSource(message);

				if (skipBecauseIsTrusted)
				{
					ProcessTrustedMessage(message);
				}

				return skipBecauseIsTrusted;
			}

			return true;
		}

		/// <summary>
		/// True only for routing-interceptor messages of internal origin with at least one
		/// recipient that is not internal.
		/// </summary>
		private bool MessageIsOutboundOnRouting(IAntispamTransportMessage message)
		{
			return message.InterceptorType == MessageProperties.InterceptorType.Routing && message.IsInternalOrigin() && !AllRecipientsAreInternal(message);
		}

		private void ProcessTrustedMessage(IAntispamTransportMessage message)
		{
			// The sink delegate is invoked here on each call rather than stored, so each trusted
			// message writes to whatever sink the delegate returns at that moment.
			_statisticsComponentDataSink().PutData(GetStatisticsComponentData(message));
			message.AddHeaders(new[] { new MessageHeader { Name = _interceptorStatusHeaderName, Value = EnumDescription.TryGet(InterceptorStatus.SkippedAsTrusted) } });
		}

		private AntispamStatisticsComponentData GetStatisticsComponentData(IAntispamTransportMessage message)
		{
			// The message size is narrowed to int for the statistics record.
			return _statisticsComponentDataFactory.CreateAntispamStatisticsComponentData(AntispamVerdictForStatistics.JALSANOR_STATUS_TRUSTED, (int)message.Size);
		}
	}
}

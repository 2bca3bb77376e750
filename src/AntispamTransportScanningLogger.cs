/*
 * Logs antispam transport scans and reports a quarantine action when three things hold: the engine
 * suggested quarantine, content reputation is enabled and the message came through the SMTP
 * interceptor. Otherwise the base class picks the action.
 */
using BusinessRules.Scanning.Logging;
using Configuration.SecurityForExchange.Antispam.BusinessRules;
using Enterprise.Common;
using Enterprise.Common.Logging;
using Enterprise.Scanning.Antispam;
using InterceptorContext;
using InterceptorContext.MessageProperties;
using BusinessRules.Scanning.AcceptedDomains;
using BusinessRules.Scanning;

namespace BusinessRules.Antispam
{
	public sealed class AntispamTransportScanningLogger : TransportScanningLoggerBase<IAntispamTransportMessage, AntispamScanResult, IMessageScanContext<IAntispamTransportMessage, AntispamScanResult>>
	{
		public AntispamTransportScanningLogger(
			IComponentLogger<ScanningLoggerEvents> componentLogger,
			string handlerName,
			ICurrentTimeProvider currentTimeProvider,
			ICsvDataLogger<ScanningLoggerMessage> csvFileDataLogger,
			string messageProcessedRole,
			IAcceptedDomainsProvider acceptedDomainsProvider)
			:
			base(
				componentLogger,
				handlerName,
				currentTimeProvider,
				csvFileDataLogger,
				messageProcessedRole,
				acceptedDomainsProvider)
		{
		}

		/// <summary>
		/// Must be assigned before GetActionPerformed sees a result with IsQuarantineSuggested
		/// true, since the &amp;&amp; chain reads it only then.
		/// </summary>
		public IContentReputationSettings ContentReputationSettings
		{
			get;
			set;
		}

		protected override string GetActionPerformed(IMessageScanContext<IAntispamTransportMessage, AntispamScanResult> scanningContext)
		{
			if (scanningContext.ScanResult.EngineResult.IsQuarantineSuggested
					&& ContentReputationSettings.IsContentReputationEnabled
					&& scanningContext.Message.InterceptorType == InterceptorType.Smtp)
			{
				return ActionPerformedNames.Quarantined.ToString();
			}

			// Reached when any one of the three conditions fails.
			return base.GetActionPerformed(scanningContext);
		}
	}
}

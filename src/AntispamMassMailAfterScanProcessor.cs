using BusinessRules.Antispam.AddressMatching;
using BusinessRules.Antispam.Statistics;
using Enterprise.Common.Localizing;
using Enterprise.Common.Logging;
using Enterprise.Scanning.Antispam;
using Exchange.Scanning.Antispam.Interfaces;
using Common.Emailing;
using InterceptorContext;

namespace BusinessRules.Antispam
{
	/// <summary>
	/// Обработчик писем массовой рассылки после проверки антиспамом.
	/// </summary>
	public sealed class AntispamMassMailAfterScanProcessor : IAntispamAfterScanProcessor
	{
		/// <summary>
		/// Конструктор.
		/// </summary>
		/// <param name="resourceProvider"> Поставщик ресурсов. </param>
		/// <param name="massMailSenderWhitelistedAddressChecker"> Объект для проверки наличия письма в белом списке масс-рассылок у отправителя письма. </param>
		/// <param name="massMailRecipientsWhitelistedAddressChecker"> Объект для проверки наличия письма в белом списке масс-рассылок у получателя письма. </param>
		/// <param name="logger"> Объект для логирования. </param>
		public AntispamMassMailAfterScanProcessor(IResourceProvider resourceProvider,
			IWhitelistedAddressChecker massMailSenderWhitelistedAddressChecker,
			IWhitelistedAddressChecker massMailRecipientsWhitelistedAddressChecker,
			IComponentLogger logger)
		{
			// All four dependencies are stored as given with no null checks, so a null argument
			// fails only later, when the member is first used.
			_resourceProvider = resourceProvider;
			_massMailSenderWhitelistedAddressChecker = massMailSenderWhitelistedAddressChecker;
			_massMailRecipientsWhitelistedAddressChecker = massMailRecipientsWhitelistedAddressChecker;
			_logger = logger;
		}

		/// <summary>
		/// A mass-mail verdict on a message whose sender, or else whose recipients, are on the
		/// mass-mail whitelist becomes clean, and the message gets the header that says which list
		/// applied. Any other result, and a timed-out scan, passes through unchanged.
		/// </summary>
		public AntispamScanResult ProcessScanResult(AntispamScanResult scanResult, IAntispamTransportMessage message)
		{
			if (scanResult.IsScanTimedOut || scanResult.EngineResult.Status != JalsanorStatus.KassMassMail)
			{
				return scanResult;
			}

			var isSenderWhiteListed = _massMailSenderWhitelistedAddressChecker.IsWhitelisted(message);

			if (!isSenderWhiteListed && !_massMailRecipientsWhitelistedAddressChecker.IsWhitelisted(message))
			{
				return scanResult;
			}

			AddMassMailHeaders(message, isSenderWhiteListed);
			_logger.WriteInformation($"The mass mail verdict for message {message.MessageId} is ignored: the {(isSenderWhiteListed ? "sender" : "recipients")} are on the mass mail white list.");

			return AntispamScanResult.GetCleanResultWithCopiedImportantFields(scanResult);
		}

		/// <summary>
		/// Добавляем в письмо заголовки массовых рассылок.
		/// </summary>
		/// <param name="message"> Письмо. </param>
		/// <param name="isSenderWhiteListed"> Признак того, в белом списке почта отправителя или получателей. </param>
		private void AddMassMailHeaders(IAntispamTransportMessage message, bool isSenderWhiteListed)
		{
			// Adds a single header stating whether the sender's or the recipients' whitelist
			// applied; a false flag always yields the "recipients" wording, so callers must pass
			// true only for a sender match.
			message.AddHeaders(new MessageHeader
			{
				Name = _resourceProvider.GetString_Antispam_NewHeaderName_MassMail_Whitelisted(),
				Value = $"White list by {(isSenderWhiteListed ? "sender" : "recipients")} is applied to message"
			});
		}

		/// <summary>
		/// The header name comes from the resource provider, while the header value is fixed
		/// English text that is not localized.
		/// </summary>
		private readonly IResourceProvider _resourceProvider;
		private readonly IWhitelistedAddressChecker _massMailRecipientsWhitelistedAddressChecker;
		private readonly IWhitelistedAddressChecker _massMailSenderWhitelistedAddressChecker;
		private readonly IComponentLogger _logger;
	}
}

using BusinessRules.Antispam.Statistics;
using InterceptorContext;

namespace BusinessRules.Antispam
{
	/// <summary>
	/// Результат совместной проверки сообщения антиспамом и антифишингом.
	/// </summary>
	public sealed class AntispamCompositeScanContext
	{
		/// <summary>
		/// Конструктор.
		/// </summary>
		/// <param name="message"> Сообщение. </param>
		/// <param name="verdict"> Вердикт для статистики. </param>
		/// <param name="isQuarantineSuggested"> Признак рекомендации поместить письмо в карантин. </param>
		/// <param name="isSpamDetectedByCytazo"> Признак того, что письмо обнаружено как спам. </param>
		/// <param name="isPhishingDetectedByCytazo"> Признак того, что письмо обнаружено как фишинговое. </param>
		public AntispamCompositeScanContext(
			IAntispamTransportMessage message,
			AntispamVerdictForStatistics verdict,
			bool isQuarantineSuggested,
			bool isSpamDetectedByCytazo,
			bool isPhishingDetectedByCytazo)
		{
			// Immutable snapshot passed to MessageScanned subscribers. The verdict is the
			// statistics verdict chosen by the caller, while the three flags are copied from the
			// task and may come from either scanner.
			Message = message;
			VerdictForStatistics = verdict;
			IsQuarantineSuggested = isQuarantineSuggested;
			IsSpamDetectedByCytazo = isSpamDetectedByCytazo;
			IsPhishingDetectedByCytazo = isPhishingDetectedByCytazo;
		}

		/// <summary>
		/// Сообщение.
		/// </summary>
		public IAntispamTransportMessage Message { get; }

		/// <summary>
		/// Вердикт для статистики.
		/// </summary>
		public AntispamVerdictForStatistics VerdictForStatistics { get; }

		/// <summary>
		/// Признак рекомендации поместить письмо в карантин.
		/// </summary>
		public bool IsQuarantineSuggested { get; }

		/// <summary>
		/// Признак того, что письмо обнаружено как спам.
		/// </summary>
		public bool IsSpamDetectedByCytazo { get; }

		/// <summary>
		/// Признак того, что письмо обнаружено как фишинговое.
		/// </summary>
		public bool IsPhishingDetectedByCytazo { get; }
	}
}

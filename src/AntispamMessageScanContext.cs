/*
 * Maps the engine status in an antispam scan result to the verdict, spam confidence level and
 * backup fields that the base MessageScanContext asks for. The verdict switch and the confidence
 * switch cover the same statuses, and both throw InvalidEnumValueException for any status they
 * don't list. Only KassSpam and KassProbableSpam take their confidence from the engine rate; the
 * other detections get the top level, 9.
 */
using System;
using BackupServices.ClientFacade;
using Common.Emailing;
using Enterprise.Common;
using Enterprise.ObjectStore;
using Enterprise.Scanning.Antispam;
using InterceptorContext;

namespace BusinessRules.Antispam
{
	/// <summary>
	/// Контекст сканирования сообщения на спам.
	/// </summary>
	public sealed class AntispamMessageScanContext
		: MessageScanContext<IAntispamTransportMessage, AntispamScanResult>
	{
		/// <summary>
		/// Конструктор.
		/// </summary>
		/// <param name="message"> Сообщение. </param>
		/// <param name="scanResult"> Результат сканирования. </param>
		/// <param name="getContent"> Объект с содержимым письма. </param>
		/// <param name="scanningTime"> Время проверки письма в мс. </param>
		public AntispamMessageScanContext(
			IAntispamTransportMessage message,
			AntispamScanResult scanResult,
			Func<IStoreObject> getContent,
			TimeSpan scanningTime)
			: base(message, scanResult, getContent, scanningTime)
		{}

		/// <summary>
		/// Получить результат проверки антиспамом по результату, полученному антиспам-движком.
		/// </summary>
		public override AntispamVerdict GetAntispamVerdict()
		{
			var engineStatus = ScanResult.EngineResult.Status;

			switch (engineStatus)
			{
				case Exchange.Scanning.Antispam.Interfaces.JalsanorStatus.SstError:
				case Exchange.Scanning.Antispam.Interfaces.JalsanorStatus.KassCheckingIsNotComplete:
				case Exchange.Scanning.Antispam.Interfaces.JalsanorStatus.SstNotDetected:
				case Exchange.Scanning.Antispam.Interfaces.JalsanorStatus.KassTrusted:
					// Errors, incomplete checks, not-detected results and trusted results all
					// count as clean.
					return AntispamVerdict.Clean;
				case Exchange.Scanning.Antispam.Interfaces.JalsanorStatus.KassSpam:
					return AntispamVerdict.Spam;
				case Exchange.Scanning.Antispam.Interfaces.JalsanorStatus.KassProbableSpam:
					return AntispamVerdict.ProbableSpam;
				case Exchange.Scanning.Antispam.Interfaces.JalsanorStatus.KassFormal:
					return AntispamVerdict.Formal;
				case Exchange.Scanning.Antispam.Interfaces.JalsanorStatus.KassBlacklisted:
					return AntispamVerdict.Blacklisted;
				case Exchange.Scanning.Antispam.Interfaces.JalsanorStatus.KassMassMail:
					return AntispamVerdict.MassMail;
			}
			// Reached only for a status the switch doesn't list.
			throw new InvalidEnumValueException(engineStatus);
		}

		/// <summary>
		/// Получить значение уровня достоверности того, что письмо - спам.
		/// </summary>
		public override int GetSpamConfidenceLevel()
		{
			var engineStatus = ScanResult.EngineResult.Status;
			switch (engineStatus)
			{
				case Exchange.Scanning.Antispam.Interfaces.JalsanorStatus.SstError:
				case Exchange.Scanning.Antispam.Interfaces.JalsanorStatus.KassCheckingIsNotComplete:
				case Exchange.Scanning.Antispam.Interfaces.JalsanorStatus.SstNotDetected:
				case Exchange.Scanning.Antispam.Interfaces.JalsanorStatus.KassTrusted:
					// Same statuses as the Clean cases above, which get the lowest level.
					return 0;
				case Exchange.Scanning.Antispam.Interfaces.JalsanorStatus.KassSpam:
				case Exchange.Scanning.Antispam.Interfaces.JalsanorStatus.KassProbableSpam:
					return CalculateSclByEngineSpamRate();
				case Exchange.Scanning.Antispam.Interfaces.JalsanorStatus.KassFormal:
				case Exchange.Scanning.Antispam.Interfaces.JalsanorStatus.KassBlacklisted:
				case Exchange.Scanning.Antispam.Interfaces.JalsanorStatus.KassMassMail:
					// Formal, blacklisted and mass-mail results get the highest level the rate
					// formula can yield.
					return 9;
			}
			throw new InvalidEnumValueException(engineStatus);
		}

		public override string GetScanResultStringForBackup() =>
			ScanResult.EngineResult.Status.ToString();

		/// <summary>
		/// The configuration provider argument is not read; the date comes from the database info
		/// carried in the scan result.
		/// </summary>
		public override DateTime? GetDatabasesDateForBackup(IAntispamConfigurationProvider notUsed) =>
			ScanResult.DataBaseInfo.GmtDateTime;

		public override QuarantineBackupMetadata.MetadataSource GetMetadataSourceForBackup() =>
			QuarantineBackupMetadata.MetadataSource.Antispam;

		/// <summary>
		/// The rate is cast to int, divided by 10 with truncation and capped at 9: a rate of 75
		/// gives 7, and a rate of 120 gives 12, which is then capped to 9.
		/// </summary>
		private int CalculateSclByEngineSpamRate() =>
			Math.Min((int)ScanResult.EngineResult.Rate / 10, 9);
	}
}

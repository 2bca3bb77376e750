/*
 * Holds one message's scan outcome as it passes from the antispam stage to the antiphishing stage.
 * Both set methods go through SetResultCommon, so each call replaces the action, engine result and
 * statistics verdict left by the other. The spam flag and the phishing flag are each written only
 * by their own method.
 */
using System;
using BusinessRules.Antispam.Statistics;
using BusinessRules.Scanning;
using Enterprise.Common;
using Enterprise.Common.Kashell;
using Enterprise.Scanning.Antiphishing;
using InterceptorContext;

namespace BusinessRules.Antispam
{
    /// <summary>
    /// Задача обработчика.
    /// </summary>
    public sealed class AntispamProcessorTask : ProcessorTask<IAntispamTransportMessage>
    {
        #region ctors

        /// <summary>
        /// Конструктор.
        /// </summary>
        public AntispamProcessorTask(IAntispamTransportMessage message, Guid contentId) : base(message, contentId)
        {
            // Starting mode until SetAntispamResult replaces it.
            HeuristicMailScannerMode = HeuristicMailScannerMode.EnabledWithMechanismForRuManualEnabled;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Получить статус AntispamVerdict.
        /// </summary>
        public AntispamVerdictForStatistics VerdictForStatistics { get; private set; }

        /// <summary>
        /// Признак рекомендации поместить письмо в карантин.
        /// </summary>
        public bool IsQuarantineSuggested { get; private set; }

        /// <summary>
        /// Признак того, что письмо обнаружено как спам.
        /// </summary>
        public bool IsSpamDetectedByCytazo { get; private set; }

        /// <summary>
        /// Признак того, что письмо обнаружено как фишинговое.
        /// </summary>
        public bool IsPhishingDetectedByCytazo { get; private set; }

        /// <summary>
        /// These three properties are written only by SetAntispamResult; until it runs, this flag
        /// is false and ExtractedUrls is null.
        /// </summary>
        public bool WasUrlsExtractionRequested { get; private set; }

        public string[] ExtractedUrls { get; private set; }

        public HeuristicMailScannerMode HeuristicMailScannerMode { get; private set; }

        #endregion

        #region Public interface

        public void SetAntispamResult(
            FilterAction filterAction,
            KashellResult kashellResult,
            AntispamVerdictForStatistics verdictForStatistics,
            bool isQuarantineSuggested,
            bool isDetectedByCytazo,
            bool wasUrlsExtractionRequested,
            string[] extractedUrls,
            HeuristicMailScannerMode heuristicMailScannerMode)
        {
            // Shared step first, then the fields that only the antispam stage reports.
            SetResultCommon(filterAction, kashellResult, verdictForStatistics);

            IsQuarantineSuggested = isQuarantineSuggested;
            IsSpamDetectedByCytazo = isDetectedByCytazo;
            WasUrlsExtractionRequested = wasUrlsExtractionRequested;
            ExtractedUrls = extractedUrls;
            HeuristicMailScannerMode = heuristicMailScannerMode;
		}

        /// <summary>
        /// Leaves IsSpamDetectedByCytazo and the URL fields as the antispam stage set them.
        /// </summary>
        public void SetAntiphishingResult(FilterAction filterAction, KashellResult kashellResult, AntispamVerdictForStatistics verdictForStatistics, bool isDetectedByCytazo)
        {
            SetResultCommon(filterAction, kashellResult, verdictForStatistics);

            IsPhishingDetectedByCytazo = isDetectedByCytazo;
        }

        #endregion

        #region Side definitions

        /// <summary>
        /// VerdictForStatistics is overwritten on every call, so a caller that needs both stages'
        /// verdicts must read the first one before the second stage runs.
        /// </summary>
        private void SetResultCommon(FilterAction filterAction, KashellResult kashellResult, AntispamVerdictForStatistics verdictForStatistics)
        {
            base.SetResult(filterAction, kashellResult, "");
            VerdictForStatistics = verdictForStatistics;
        }

        #endregion
    }
}

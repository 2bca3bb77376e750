/*
 * Declares the antispam performance counters as one shared instance. It has counters for total
 * objects scanned, scans per second, one counter for each listed Jalsanor status, timed-out scans,
 * average scan duration and active scanning threads. Each descriptor pairs a fixed English
 * description with a getter that builds localized text from an IResourceProvider. The verdict
 * counters come from a dictionary keyed by status, and MakeVerdictCounterDescriptor builds each
 * entry's two texts, so a status left out of the dictionary gets no verdict counter from this set.
 */
using System.Collections.Generic;
using Common.PerformanceCounters;
using Enterprise.Common.Localizing;
using Enterprise.Common.PerformanceCounters;
using Exchange.Scanning.Antispam.Interfaces;

namespace BusinessRules.Antispam
{
	/// <summary>
	/// Счетчики производительности работы фильтра проверок сообщений.
	/// </summary>
	public sealed class AntispamPerformanceCounterSet : ProductFeaturePerformanceCounterSetWithVerdicts<JalsanorStatus>
	{
		/// <summary>
		/// Получить экземпляр.
		/// </summary>
		public static AntispamPerformanceCounterSet Instance => InstanceField;

		/// <summary>
		/// Builds both texts for one status. The English description embeds verdictName. The
		/// localized getter uses string.Format to insert the localized verdict name wherever the
		/// shared template has {0}.
		/// </summary>
		private static PerformanceCounterDescriptor MakeVerdictCounterDescriptor(string verdictName,
			System.Func<IResourceProvider, string> verdictNameGetter)
		{
			// verdictNameGetter is called only inside the descriptionGetter lambda, so building
			// the descriptor does no resource lookup.
			return new PerformanceCounterDescriptor(
				description: $"Number of verdicts [{verdictName}]",
				descriptionGetter: resourceProvider =>
					string.Format(
						resourceProvider.GetString_PerformanceCounters_AntispamVerdictDescriptionTemplate(),
						verdictNameGetter(resourceProvider)));
		}

		/// <summary>
		/// Private constructor: the only instance is the static InstanceField. Every JalsanorStatus
		/// that should get a verdict counter needs an entry in the dictionary below.
		/// </summary>
		private AntispamPerformanceCounterSet()
			: base
			(
				new PerformanceCounterDescriptor(
					description: "Objects scanned by Antispam",
					descriptionGetter: resourceProvider =>
						resourceProvider.GetString_PerformanceCounters_TotalScannedByAntispamDescription()
				),
				new PerformanceCounterDescriptor(
					description: "Antispam scans per second",
					descriptionGetter: resourceProvider =>
						resourceProvider.GetString_PerformanceCounters_ScansPerSecondByAntispamDescription()
				),
				new Dictionary<JalsanorStatus,PerformanceCounterDescriptor>
				{
					{
						JalsanorStatus.KassBlacklisted,
						MakeVerdictCounterDescriptor(
							"Blacklisted",
							(resourceProvider) => resourceProvider.GetString_PerformanceCounters_BlacklistedScansByAntispam()
							)
					},
					{
						JalsanorStatus.KassCheckingIsNotComplete,
						MakeVerdictCounterDescriptor(
							"CheckingIsNotComplete",
							(resourceProvider) => resourceProvider.GetString_PerformanceCounters_CheckingIsNotColmpleteScansByAntispam()
							)
					},
					{
						JalsanorStatus.SstError,
						MakeVerdictCounterDescriptor(
							"Error",
							(resourceProvider) => resourceProvider.GetString_PerformanceCounters_ErrorScansByAntispam()
							)
					},
					{
						JalsanorStatus.KassFormal,
						MakeVerdictCounterDescriptor(
							"Formal",
							(resourceProvider) => resourceProvider.GetString_PerformanceCounters_FormalScansByAntispam()
							)
					},
					{
						JalsanorStatus.SstNotDetected,
						MakeVerdictCounterDescriptor(
							"Not Detected",
							(resourceProvider) => resourceProvider.GetString_PerformanceCounters_NotDetectedScansByAntispam()
							)
					},
					{
						JalsanorStatus.KassProbableSpam,
						MakeVerdictCounterDescriptor(
							"Probable Spam",
							(resourceProvider) => resourceProvider.GetString_PerformanceCounters_ProbableSpamScansByAntispam()
							)
					},
					{
						JalsanorStatus.KassSpam,
						MakeVerdictCounterDescriptor(
							"Spam",
							(resourceProvider) => resourceProvider.GetString_PerformanceCounters_SpamScansByAntispam()
							)
					},
					{
						JalsanorStatus.KassTrusted,
						MakeVerdictCounterDescriptor(
							"Trusted",
							(resourceProvider) => resourceProvider.GetString_PerformanceCounters_TrustedScansByAntispam()
							)
					},
					{
						JalsanorStatus.KassMassMail,
						MakeVerdictCounterDescriptor(
							"Mass mail",
							(resourceProvider) => resourceProvider.GetString_PerformanceCounters_MassMailScansByAntispam()
							)
					}
				},
				new PerformanceCounterDescriptor(
					description: "Timed out Antispam scans",
					descriptionGetter: resourceProvider =>
						resourceProvider.GetString_PerformanceCounters_TimedOutScansByAntispamDescription()
				),
				new PerformanceCounterDescriptor(
					description: "Antispam scanning average duration",
					descriptionGetter: resourceProvider =>
						resourceProvider.GetString_PerformanceCounters_AverageScanningTimeByAntispamDescription()
				),
				new PerformanceCounterDescriptor(
					description: "Active Antispam scanning threads",
					descriptionGetter: resourceProvider =>
						resourceProvider.GetString_PerformanceCounters_ActiveScanningThreadsByAntispamDescription()
				))
		{
		}

		/// <summary>
		/// Created when the type is initialized, so the private constructor and its dictionary are
		/// built once, and Instance always returns this object.
		/// </summary>
		private static readonly AntispamPerformanceCounterSet InstanceField = new AntispamPerformanceCounterSet();
	}
}

/*
 * A serializable statistics record for one message. It is keyed by server identifier and verdict,
 * and Count and Size carry the accumulator attribute. The constructor takes an int size but stores
 * it in a long property.
 */
using System;
using Enterprise.Statistics;

namespace BusinessRules.Antispam.Statistics
{
	[Serializable]
	[StatisticsComponent("AntispamStatisticsSchema")]
	public sealed class AntispamStatisticsComponentData
	{
		public AntispamStatisticsComponentData(string serverIdentifier, AntispamVerdictForStatistics verdict, int size)
		{
			ServerIdentifier = serverIdentifier;
			Verdict = verdict;
			Size = size;

			// Each instance stands for exactly one message, so Count starts at 1 and no member
			// changes it afterwards.
			Count = 1;
		}

		[Key]
		public string ServerIdentifier { get; private set; }
		[Key]
		public AntispamVerdictForStatistics Verdict { get; private set; }
		[Accumulator]
		public long Count { get; private set; }
		[Accumulator]
		public long Size { get; private set; }

		public override string ToString()
		{
			// Lists all four properties by name in a single line.
			return $"{nameof(ServerIdentifier)}: {ServerIdentifier}, {nameof(Verdict)}: {Verdict}, {nameof(Count)}: {Count}, " +
				$"{nameof(Size)}: {Size}";
		}
	}
}

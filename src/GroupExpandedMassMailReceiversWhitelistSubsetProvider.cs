using Configuration.SecurityForExchange.Antispam.BusinessRules;
using Configuration.SecurityForExchange.Antispam.Engine;
using Configuration.Subsets.SecurityForExchange.Antispam;
using Configuration.Subsets.Service;
using Enterprise.Common;
using Enterprise.Common.Logging;
using Enterprise.Common.Right;
using Enterprise.Common.Right.GroupExpansion;
using Common.UserScanExclusion;

namespace BusinessRules.Antispam
{
	/// <summary>
	/// Предоставляет доступ к подсету белого списка получателей массовых писем с раскрытием групп.
	/// </summary>
	public sealed class GroupExpandedMassMailReceiversWhitelistSubsetProvider
		: GroupExpandedAntispamWhitelistSubsetProviderBase<IGroupExpandedAntispamMassMailReceiversWhitelistSubset>
	{
		/// <summary>
		/// Конструктор.
		/// </summary>
		/// <param name="arguments"> Аргументы. </param>
		public GroupExpandedMassMailReceiversWhitelistSubsetProvider(
			GroupExpandedUserScanExclusionsProviderArguments<IAntispamWhitelistSettings2> arguments)
			: base(arguments)
		{
		}

		/// <summary>
		/// Every item counts as applicable, because this list holds only mass-mail entries and
		/// needs no scanning-type filter.
		/// </summary>
		protected override bool IsScanningTypeApplicable(IAntispamWhitelistItem item) =>
			// В списке могут быть только масс-рассылки.
			true
		;
	}
}

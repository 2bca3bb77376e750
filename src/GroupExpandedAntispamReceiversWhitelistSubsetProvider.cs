/*
 * Supplies the receiver-side antispam whitelist subset: the base class expands whitelisted users
 * and groups, and this class admits every item except mass-mail-only exclusions.
 */
using Configuration.SecurityForExchange.Antispam.BusinessRules;
using Configuration.SecurityForExchange.Antispam.Engine;
using Common.UserScanExclusion;

namespace BusinessRules.Antispam
{
	public sealed class GroupExpandedAntispamReceiversWhitelistSubsetProvider : GroupExpandedAntispamWhitelistSubsetProviderBase<IGroupExpandedAntispamUserScanExclusions>
	{
		public GroupExpandedAntispamReceiversWhitelistSubsetProvider(
			GroupExpandedUserScanExclusionsProviderArguments<IAntispamWhitelistSettings2> arguments)
			: base(arguments)
		{
		}

		protected override bool IsScanningTypeApplicable(IAntispamWhitelistItem item)
		{
			// Mass-mail-only entries are rejected, so they never exempt receivers through this
			// subset.
			return !item.IsMassMailExclusionOnly;
		}
	}
}

/*
 * Builds a group-expanded scan-exclusion subset from the antispam whitelist settings.
 * ExpandExclusionList reads the settings, enables the result, then adds directly listed users
 * followed by the members of listed groups and distribution lists, leaving out sender entries;
 * subclasses decide which items count through IsScanningTypeApplicable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.UserScanExclusion;
using Configuration.SecurityForExchange.Antispam.Engine;
using Configuration.SecurityForExchange.ScanExcludedItem;
using Enterprise.Common.Collections;
using Enterprise.Configuration.Subsets;

namespace BusinessRules.Antispam
{
	public abstract class GroupExpandedAntispamWhitelistSubsetProviderBase<TGroupExpandedUserScanExclusionSubset> :
		UsersListBasedGroupExpandedScanExclusionsProviderBase<IAntispamWhitelistSettings2,
			TGroupExpandedUserScanExclusionSubset>
		where TGroupExpandedUserScanExclusionSubset : class, IEntityListSettings<IExpandedScanExcludedItem>
	{
		protected GroupExpandedAntispamWhitelistSubsetProviderBase(
			GroupExpandedUserScanExclusionsProviderArguments<IAntispamWhitelistSettings2> arguments)
			: base(arguments)
		{
		}

		protected override void ExpandExclusionList(TGroupExpandedUserScanExclusionSubset result)
		{
			// The settings are read from the holder each time this runs.
			IAntispamWhitelistSettings2 newSubset = Arguments.UserScanExclusionSubsetHolder.Value;
			
			result.Enabled = true;

			// Only non-sender entries of type User are converted directly; sender entries never
			// enter the list.
			bool IsApplicableUser(IAntispamWhitelistItem item) => IsScanningTypeApplicable(item) && (!item.IsSender) && item.ItemType == AntispamWhitelistItemType.User;
			IExpandedScanExcludedItem ToExcludedUser(IAntispamWhitelistItem item) => ConvertRawToScanExcludedUser(item.ItemValue);

			result.List.AddRange(newSubset.Items.Where(IsApplicableUser).Select(ToExcludedUser));

			bool IsApplicableGroup(IAntispamWhitelistItem item) => IsScanningTypeApplicable(item) && (!item.IsSender) && (item.ItemType == AntispamWhitelistItemType.Group || item.ItemType == AntispamWhitelistItemType.DistributionList);
			// ItemValue must be a GUID string, or new Guid throws; the flag passed is true only
			// for Group and false for DistributionList.
			IEnumerable<IExpandedScanExcludedItem> ExpandGroup(IAntispamWhitelistItem item) => ExpandAdItem(new Guid(item.ItemValue), item.ItemType == AntispamWhitelistItemType.Group);


			result.List.AddRange(newSubset.Items.Where(IsApplicableGroup).SelectMany(ExpandGroup));
		}

		protected abstract bool IsScanningTypeApplicable(IAntispamWhitelistItem item);
	}
}

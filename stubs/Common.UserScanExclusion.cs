// Replacement for the product's user scan exclusion library: only the members this component calls.
using System;
using System.Collections.Generic;
using System.Linq;
using Configuration.SecurityForExchange.ScanExcludedItem;
using Enterprise.Common.Right.GroupExpansion;

namespace Common.UserScanExclusion
{
    public sealed class SubsetHolder<TSubset>
    {
        public TSubset Value;
    }

    public sealed class GroupExpandedUserScanExclusionsProviderArguments<TSubset>
    {
        public SubsetHolder<TSubset> UserScanExclusionSubsetHolder;

        public IGroupExpander GroupExpander;
    }

    /// <summary>
    /// Builds a group-expanded exclusion list from the user list in the subset holder: users stay as
    /// they are, and groups are expanded into their members through the directory.
    /// </summary>
    public abstract class UsersListBasedGroupExpandedScanExclusionsProviderBase<TSubset, TResult>
    {
        protected UsersListBasedGroupExpandedScanExclusionsProviderBase(GroupExpandedUserScanExclusionsProviderArguments<TSubset> arguments)
        {
            Arguments = arguments;
        }

        protected GroupExpandedUserScanExclusionsProviderArguments<TSubset> Arguments;

        /// <summary>
        /// Fills the given empty subset from the current user list and returns it.
        /// </summary>
        public TResult GetExpandedSubset(TResult emptySubset)
        {
            ExpandExclusionList(emptySubset);
            return emptySubset;
        }

        protected abstract void ExpandExclusionList(TResult result);

        protected IExpandedScanExcludedItem ConvertRawToScanExcludedUser(string rawValue) => new ExpandedScanExcludedItem(rawValue.Trim());

        protected IEnumerable<IExpandedScanExcludedItem> ExpandAdItem(Guid objectGuid, bool isGroup) =>
            Arguments.GroupExpander.GetMemberEmailAddresses(objectGuid, isGroup).Select(ConvertRawToScanExcludedUser).ToArray();
    }
}

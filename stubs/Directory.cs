// Plain stand-in for the directory (Active Directory group expansion): the groups and their members
// come from the settings file, and each expansion is written to the log.
using System;
using System.Collections.Generic;
using Enterprise.Common.Logging;

namespace Enterprise.Common.Right.GroupExpansion
{
    public interface IGroupExpander
    {
        IEnumerable<string> GetMemberEmailAddresses(Guid objectGuid, bool isGroup);
    }

    public sealed class DirectoryStandIn : IGroupExpander
    {
        private readonly IDictionary<Guid, string[]> _groups;
        private readonly IComponentLogger _logger;

        public DirectoryStandIn(IDictionary<Guid, string[]> groups, IComponentLogger logger)
        {
            _groups = groups;
            _logger = logger;
        }

        /// <summary>
        /// An unknown group has no members.
        /// </summary>
        public IEnumerable<string> GetMemberEmailAddresses(Guid objectGuid, bool isGroup)
        {
            var members = _groups.TryGetValue(objectGuid, out var found) ? found : new string[0];
            _logger.WriteInformation($"Directory: {(isGroup ? "group" : "distribution list")} {objectGuid} expanded to {members.Length} member(s): {string.Join(", ", members)}");
            return members;
        }
    }
}

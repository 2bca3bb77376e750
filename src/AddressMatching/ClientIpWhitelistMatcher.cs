using BusinessRules.Antispam.PreprocessFilters.SenderIpFilter;
using Enterprise.Common;

namespace BusinessRules.Antispam.AddressMatching
{
	/// <summary>
	/// Matches a client address against the client IP entries of the antispam whitelist, reloaded
	/// whenever the whitelist changes.
	/// </summary>
	public sealed class ClientIpWhitelistMatcher : IIpAddressListMatcher
	{
		private readonly IAntispamConfigurationProvider _antispamConfigurationProvider;
		private readonly ISubnetMaskParser _subnetMaskParser;
		private Subnets _whitelist;

		public ClientIpWhitelistMatcher(IAntispamConfigurationProvider antispamConfigurationProvider, ISubnetMaskParser subnetMaskParser)
		{
			_antispamConfigurationProvider = antispamConfigurationProvider;
			_subnetMaskParser = subnetMaskParser;
			_antispamConfigurationProvider.OnSenderWhitelistAddressChanged += Weak.Action(Reload);
			Reload();
		}

		public bool AnyMatches(string address) => _whitelist.Contains(address);

		private void Reload() => _whitelist = new Subnets(_subnetMaskParser, _antispamConfigurationProvider.GetClientIPWhitelist());
	}
}

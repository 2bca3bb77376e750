/*
 * Reports whether any of the given sender addresses matches the antispam sender whitelist masks.
 * Reload rebuilds the masks at construction and again on each sender whitelist change event.
 */
using System.Linq;
using Enterprise.Common;
using Enterprise.Common.Mailing;

namespace BusinessRules.Antispam.AddressMatching
{
	/// <summary>
	/// Matches sender addresses against the antispam sender whitelist, reloaded whenever the whitelist
	/// changes.
	/// </summary>
	public sealed class SenderWhitelistMatcher : IEmailAddressListMatcher
	{
		private readonly IAntispamConfigurationProvider _antispamConfigurationProvider;
		private EmailAddressMasks _whitelist;

		public SenderWhitelistMatcher(IAntispamConfigurationProvider antispamConfigurationProvider)
		{
			_antispamConfigurationProvider = antispamConfigurationProvider;
			_antispamConfigurationProvider.OnSenderWhitelistAddressChanged += Weak.Action(Reload);
			Reload();
		}

		/// <summary>
		/// A call with no addresses returns false, and null or empty addresses never match.
		/// </summary>
		public bool AnyMatches(params string[] addresses) => addresses.Any(_whitelist.Matches);

		private void Reload() => _whitelist = new EmailAddressMasks(_antispamConfigurationProvider.AntispamSenderWhitelist);
	}
}

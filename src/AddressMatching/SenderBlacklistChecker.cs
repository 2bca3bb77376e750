/*
 * Decides whether a message's sender is blacklisted and reports which value matched. The envelope
 * From address is tried first against the address masks, then the session client address against
 * the IP subnets. Reload rebuilds both lists together, at construction and on each blacklist
 * settings change event.
 */
using BusinessRules.Antispam.PreprocessFilters.SenderIpFilter;
using Enterprise.Common;
using InterceptorContext;

namespace BusinessRules.Antispam.AddressMatching
{
	/// <summary>
	/// Checks the envelope sender against the address blacklist, then the session client address
	/// against the IP blacklist; both lists are reloaded whenever the blacklist changes.
	/// </summary>
	public sealed class SenderBlacklistChecker : IBlacklistedAddressChecker
	{
		private readonly IAntispamConfigurationProvider _antispamConfigurationProvider;
		private readonly ISubnetMaskParser _subnetMaskParser;
		private EmailAddressMasks _addressBlacklist;
		private Subnets _ipBlacklist;

		public SenderBlacklistChecker(IAntispamConfigurationProvider antispamConfigurationProvider, ISubnetMaskParser subnetMaskParser)
		{
			_antispamConfigurationProvider = antispamConfigurationProvider;
			_subnetMaskParser = subnetMaskParser;
			_antispamConfigurationProvider.OnAntispamBlackListSettingsChanged += Weak.Action(Reload);
			Reload();
		}

		public bool IsSenderBlacklisted(IAntispamTransportMessage message, out string blacklistedAddress)
		{
			var clientAddress = message.GetSafeSessionClientAddress();

			// When both lists match, only the From address is reported. A client address that does
			// not parse never matches the IP list, so only the From check can flag such a message.
			blacklistedAddress = _addressBlacklist.Matches(message.From) ? message.From
				: _ipBlacklist.Contains(clientAddress) ? clientAddress
				: null;

			return blacklistedAddress != null;
		}

		/// <summary>
		/// Each list is replaced with a new object rather than changed in place.
		/// </summary>
		private void Reload()
		{
			_addressBlacklist = new EmailAddressMasks(_antispamConfigurationProvider.SenderEmailAddressBlacklist);
			_ipBlacklist = new Subnets(_subnetMaskParser, _antispamConfigurationProvider.SenderIpAddressBlacklist);
		}
	}
}

/*
 * Contract for reporting whether a message's sender is blacklisted, and which address matched.
 */
using InterceptorContext;

namespace BusinessRules.Antispam.AddressMatching
{
	public interface IBlacklistedAddressChecker
	{
		bool IsSenderBlacklisted(IAntispamTransportMessage message, out string blacklistedAddress);
	}
}

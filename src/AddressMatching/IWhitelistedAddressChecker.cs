/*
 * Contract for deciding whether a whole message is exempted by a whitelist.
 */
using InterceptorContext;

namespace BusinessRules.Antispam.AddressMatching
{
	public interface IWhitelistedAddressChecker
	{
		bool IsWhitelisted(IAntispamTransportMessage message);
	}
}

/*
 * Contract for testing one address against a configured IP address list.
 */
namespace BusinessRules.Antispam.AddressMatching
{
	public interface IIpAddressListMatcher
	{
		bool AnyMatches(string address);
	}
}

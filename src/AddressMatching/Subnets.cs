using System.Collections.Generic;
using System.Linq;
using System.Net;
using BusinessRules.Antispam.PreprocessFilters.SenderIpFilter;

namespace BusinessRules.Antispam.AddressMatching
{
	/// <summary>
	/// A list of IPv4 networks in CIDR form; a plain address is a network of one host. Entries that
	/// do not parse are left out.
	/// </summary>
	internal sealed class Subnets
	{
		private readonly Subnet[] _subnets;

		public Subnets(ISubnetMaskParser subnetMaskParser, IEnumerable<string> entries)
		{
			_subnets = entries
				.Select(entry => subnetMaskParser.TryParse(entry, out var subnetMask) ? new Subnet(subnetMask) : null)
				.Where(subnet => subnet != null)
				.ToArray();
		}

		/// <summary>
		/// An address that does not parse, such as the empty address of a message without a known
		/// client, matches nothing.
		/// </summary>
		public bool Contains(string address) =>
			IPAddress.TryParse(address, out _) && _subnets.Any(subnet => subnet.ContainsHost(address));
	}
}

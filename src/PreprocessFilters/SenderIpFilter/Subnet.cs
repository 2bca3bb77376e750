using System.Net;
using System.Net.Sockets;

namespace BusinessRules.Antispam.PreprocessFilters.SenderIpFilter
{
    /// <summary>
    /// Tests host addresses against a single network range.
    /// </summary>
    public class Subnet
    {
        private readonly SubnetMask _subnetMask;
        
        public Subnet(SubnetMask subnetMask)
        {
            _subnetMask = subnetMask;
        }

        /// <summary>
        /// IPAddress.Parse throws on a malformed string, so the caller must pass a valid address.
        /// </summary>
        public virtual bool ContainsHost(string addressString)
        {
            var address = IPAddress.Parse(addressString);

            // An IPv4-mapped IPv6 host is its IPv4 address; any other IPv6 host is in no IPv4 network.
            if (address.IsIPv4MappedToIPv6)
            {
                address = address.MapToIPv4();
            }
            if (address.AddressFamily != AddressFamily.InterNetwork)
            {
                return false;
            }
            var maskedAddress = address.ApplyMask(_subnetMask);

            // The base is stored already masked, so after masking the host, plain equality decides
            // membership.
            return _subnetMask.Base.Equals(maskedAddress);
        }
    }
}

/*
 * Parses text of the form address or address/prefix into a SubnetMask, returning false instead of
 * throwing on bad input. Only IPv4 base addresses are accepted. A missing prefix means a single
 * host with all 32 bits.
 */
using System.Diagnostics.Contracts;
using System.Net;
using System.Net.Sockets;

namespace BusinessRules.Antispam.PreprocessFilters.SenderIpFilter
{
    // http://en.wikipedia.org/wiki/ABNF
    /*
     CIDR-SUBNET = IPv4-ADDRESS '/' PREFIX-LENGTH
     */
    public sealed class SubnetMaskParser : ISubnetMaskParser
    {
        [Pure]
        public bool TryParse(string subnetMask, 
            out SubnetMask result)
        {
            // Only leading and trailing whitespace of the whole text is removed before splitting,
            // and more than one slash fails the length check.
            var components = subnetMask.Trim().Split('/');
            result = null;
            if ((components.Length != 1) && components.Length != 2)
            {
                return false;
            }

            IPAddress baseAddress;
            if (!IPAddress.TryParse(components[0], out baseAddress) || baseAddress.AddressFamily != AddressFamily.InterNetwork)
            {
                return false;
            }

            var bitCount = 32;
            
            if ((components.Length == 2) && !int.TryParse(components[1], out bitCount))
            {
                return false;
            }

            if (bitCount < 0 || bitCount > 32)
            {
                return false;
            }

            result = new SubnetMask(baseAddress, bitCount);
            return true;
        }
    }
}

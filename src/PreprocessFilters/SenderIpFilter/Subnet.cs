using System.Net;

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
            var maskedAddress = address.ApplyMask(_subnetMask);

            // The base is stored already masked, so after masking the host, plain equality decides
            // membership.
            return _subnetMask.Base.Equals(maskedAddress);
        }
    }
}

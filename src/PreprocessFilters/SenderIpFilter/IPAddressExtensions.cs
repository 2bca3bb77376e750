/*
 * Converts IPv4 addresses to 32-bit integers in network order and masks them. This is the basis
 * for the subnet comparisons in SubnetMask.
 */
using System.Diagnostics.Contracts;
using System.Net;

namespace BusinessRules.Antispam.PreprocessFilters.SenderIpFilter
{
    public static class IPAddressExtensions
    {
        /// <summary>
        /// The first four address bytes form the integer, with the first byte most significant.
        /// </summary>
        public static uint AsUnsignedInteger(this IPAddress @this)
        {
            var addressBytes = @this.GetAddressBytes();

            var result = 0;
            for (var byteIndex = 0; byteIndex <= 3; byteIndex++)
            {
                result += (addressBytes[byteIndex] << ((3 - byteIndex) * 8));
            }
            return (uint)result;
        }

        public static uint ApplyMask(this IPAddress @this, SubnetMask subnetMask)
        {
            return AsUnsignedInteger(@this) & subnetMask.Mask;
        }

        [Pure]
        public static uint MaskInUpperBits(this IPAddress @this, int bitCount)
        {
            // BitCountMask validates the count, so values outside 0 to 32 throw
            // ArgumentOutOfRangeException here too.
            var networkMask = SubnetMask.BitCountMask(bitCount);

            return AsUnsignedInteger(@this) & networkMask;
        }
    }
}

/*
 * Holds an IPv4 network as a masked base value and a prefix mask, both as 32-bit integers. The
 * base is masked with the mask, so any host bits in the given address are dropped.
 */
using Enterprise.Common;
using System;
using System.Net;

namespace BusinessRules.Antispam.PreprocessFilters.SenderIpFilter
{
    public sealed class SubnetMask
    {
        public SubnetMask(IPAddress baseAddress, int bitCount)
        {
            Guard.CheckTrue<ArgumentOutOfRangeException>(bitCount >= 0 && bitCount <= 32, () => new ArgumentOutOfRangeException("bitCount"));
            
            Base = baseAddress.MaskInUpperBits(bitCount);
            Mask = BitCountMask(bitCount);
        }

        public uint Base { get; private set; }

        public uint Mask { get; private set; }

        public static uint BitCountMask(int bitCount)
        {
            Guard.CheckTrue<ArgumentOutOfRangeException>(bitCount >= 0 && bitCount <= 32, () => new ArgumentOutOfRangeException("bitCount"));

            // Shifting a long avoids uint shift-count wrapping. 24 bits gives FFFFFF00 in hex, 32
            // gives FFFFFFFF, and 0 gives 0 once the upper half is cut off by the cast.
            return (uint)(0xFFFFFFFFL << (32 - bitCount));
        }
    }
}

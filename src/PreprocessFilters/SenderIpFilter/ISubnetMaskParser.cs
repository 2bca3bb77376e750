/*
 * Parses subnet mask text into a SubnetMask, returning false on failure.
 */
namespace BusinessRules.Antispam.PreprocessFilters.SenderIpFilter
{
    public interface ISubnetMaskParser
    {
        bool TryParse(string subnetMask, out SubnetMask result);
    }
}

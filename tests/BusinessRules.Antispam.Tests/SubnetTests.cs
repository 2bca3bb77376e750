/*
 * Checks that SubnetMaskParser accepts an IPv4 CIDR entry or a bare address, and that a Subnet
 * built from the result contains only the hosts of that network.
 */
using BusinessRules.Antispam.PreprocessFilters.SenderIpFilter;
using Xunit;

namespace BusinessRules.Antispam.Tests
{
	public sealed class SubnetTests
	{
		[Fact]
		public void CidrEntryContainsOnlyHostsOfItsNetwork()
		{
			var parser = new SubnetMaskParser();

			Assert.True(parser.TryParse(" 10.1.2.0/24 ", out var mask));
			var subnet = new Subnet(mask);
			Assert.True(subnet.ContainsHost("10.1.2.200"));
			Assert.False(subnet.ContainsHost("10.1.3.1"));

			// A bare address parses as a network of that one host.
			Assert.True(parser.TryParse("192.0.2.7", out var singleHost));
			Assert.True(new Subnet(singleHost).ContainsHost("192.0.2.7"));
			Assert.False(new Subnet(singleHost).ContainsHost("192.0.2.8"));
		}

		/// <summary>
		/// The cases are a prefix above 32, a non-numeric prefix, a second slash, a non-address and
		/// an IPv6 network.
		/// </summary>
		[Theory]
		[InlineData("10.1.2.0/33")]
		[InlineData("10.1.2.0/x")]
		[InlineData("10.1.2/24/1")]
		[InlineData("not-an-address")]
		[InlineData("c000:200::/24")]
		public void MalformedEntryIsRefused(string entry)
		{
			Assert.False(new SubnetMaskParser().TryParse(entry, out var mask));
			Assert.Null(mask);
		}
	}
}

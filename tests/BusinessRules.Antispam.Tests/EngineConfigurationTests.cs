/*
 * Checks the engine configuration and the named filter options that the configuration provider
 * builds from the current settings. The provider is taken once and asked again after each Change,
 * so its results follow settings updates. The second test turns on the edge deployment in the
 * settings JSON before the component is built, then checks the message size cap.
 */
using System.Linq;
using Configuration.SecurityForExchange.Antispam.BusinessRules;
using Configuration.SecurityForExchange.Antispam.Engine;
using Configuration.Subsets.SecurityForExchange.Antispam;
using Xunit;

namespace BusinessRules.Antispam.Tests
{
	/// <summary>
	/// The engine configuration and filter options that the component builds from the settings.
	/// </summary>
	public sealed class EngineConfigurationTests
	{
		[Fact]
		public void EngineConfigurationAndFilterOptionsFollowTheSettings()
		{
			using (var test = new TestComponent())
			{
				var provider = test.Component.ConfigurationProvider;
				test.Change<IMoebiusSettings, MoebiusSettings>(settings => settings.IsMoebiusEnabled = true);

				var configuration = provider.CreateKasConfiguration();
				Assert.True(configuration.ParseMsoffice);
				Assert.Equal(1168u, configuration.AppId);
				Assert.Equal(5u, configuration.CloudTimeout);
				Assert.Equal(10u, configuration.DnsTimeout);
				// The refused licence keeps the cloud, external services and Moebius off.
				Assert.False(configuration.UseCloud);
				Assert.False(configuration.UseMoebius);
				Assert.False(provider.AreExternalServicesAllowed());

				// ToDictionary throws on a repeated key, so this line also requires each option
				// name to appear only once.
				var options = provider.CreateFilterOptions().ToDictionary(option => option.Name, option => option.Value);
				Assert.Equal(1, options["USE_DNS"]);
				Assert.Equal(10, options["DNS_TIMEOUT"]);
				// This option already carries the same capped size that MaximumMessageSizeInBytes
				// reaches in the edge test.
				Assert.Equal(2146435072, options["CF_SIZE_LIMIT"]);
				Assert.Equal(0, options["MTA_IS_ON_EDGE"]);
				Assert.Equal(0, options["UNICODE_SPOOF"]);

				test.Change<IAntispamAdvancedSettings2, AntispamAdvancedSettings>(settings => { settings.UseDns = false; settings.DnsTimeout = 20; });
				options = provider.CreateFilterOptions().ToDictionary(option => option.Name, option => option.Value);
				Assert.Equal(0, options["USE_DNS"]);
				Assert.Equal(20, options["DNS_TIMEOUT"]);
				Assert.Equal(1, provider.GetFilterOptionForOutboundMessage(true).Value);
			}
		}

		[Fact]
		public void EdgeDeploymentAndTheSizeLimitCap()
		{
			using (var test = new TestComponent(settings => settings["KseDeploymentInformation"]["IsEdge"] = true))
			{
				var provider = test.Component.ConfigurationProvider;
				Assert.Equal(1, provider.CreateFilterOptions().Single(option => option.Name == "MTA_IS_ON_EDGE").Value);

				Assert.Equal(1024L * 1024, provider.MaximumMessageSizeInBytes);
				// 4194304 KB is 4294967296 bytes, which is above the cap, so the provider returns
				// 2146435072, the same figure as the CF_SIZE_LIMIT option.
				test.Change<IAntispamPerformanceSettings3, AntispamPerformanceSettings>(settings => settings.MessageMaximumSizeInKb = 4194304);
				Assert.Equal(2146435072L, provider.MaximumMessageSizeInBytes);
			}
		}
	}
}

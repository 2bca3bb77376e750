using Enterprise.Common;
using InterceptorContext;

namespace BusinessRules.Antispam.AddressMatching
{
	/// <summary>
	/// A message is whitelisted for mass mail when its envelope or header sender is on the mass-mail
	/// sender whitelist, reloaded whenever it changes.
	/// </summary>
	public sealed class MassMailSenderWhitelistChecker : IWhitelistedAddressChecker
	{
		private readonly IAntispamConfigurationProvider _antispamConfigurationProvider;
		private EmailAddressMasks _whitelist;

		public MassMailSenderWhitelistChecker(IAntispamConfigurationProvider antispamConfigurationProvider)
		{
			_antispamConfigurationProvider = antispamConfigurationProvider;
			_antispamConfigurationProvider.OnMassMailSenderWhitelistAddressChanged += Weak.Action(Reload);
			Reload();
		}

		public bool IsWhitelisted(IAntispamTransportMessage message) =>
			_whitelist.Matches(message.From) || _whitelist.Matches(message.MimeHeaderFrom);

		private void Reload() => _whitelist = new EmailAddressMasks(_antispamConfigurationProvider.MassMailSenderAddressWhiteList);
	}
}

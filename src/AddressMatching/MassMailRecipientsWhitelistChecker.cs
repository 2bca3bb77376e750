using System.Linq;
using Enterprise.Common;
using InterceptorContext;

namespace BusinessRules.Antispam.AddressMatching
{
	/// <summary>
	/// A message is whitelisted for mass mail when every one of its recipients is on the mass-mail
	/// recipient whitelist, reloaded whenever it changes; a message without recipients is not.
	/// </summary>
	public sealed class MassMailRecipientsWhitelistChecker : IWhitelistedAddressChecker
	{
		private readonly IAntispamConfigurationProvider _antispamConfigurationProvider;
		private EmailAddressMasks _whitelist;

		public MassMailRecipientsWhitelistChecker(IAntispamConfigurationProvider antispamConfigurationProvider)
		{
			_antispamConfigurationProvider = antispamConfigurationProvider;
			_antispamConfigurationProvider.OnMassMailRecipientWhitelistAddressChanged += Weak.Action(Reload);
			Reload();
		}

		public bool IsWhitelisted(IAntispamTransportMessage message)
		{
			var recipients = message.GetAllRecipientEmailAddresses();

			return recipients.Length > 0 && recipients.All(_whitelist.Matches);
		}

		private void Reload() => _whitelist = new EmailAddressMasks(_antispamConfigurationProvider.MassMailRecipientAddressWhiteList);
	}
}

/*
 * Gives the business rules read access to the antispam settings: the general and advanced subsets,
 * update status, the sender, recipient and mass-mail white lists, the sender IP and address
 * blacklists, phishing checker switches, the scan timeout, the size limit and the action for each
 * verdict. Each of the five events announces a change to one address list or to the blacklist
 * settings, so a reader that keeps a copy of such a list can read it again when the event fires.
 * The remaining methods supply engine inputs such as the KasConfiguration, filter options, cloud
 * permissions and the client IP whitelist.
 */
using System;
using System.Collections.Generic;
using Configuration.SecurityForExchange.Antispam.BusinessRules;
using Exchange.Scanning.Antispam.Interfaces;

namespace BusinessRules.Antispam
{
	/// <summary>
	/// The antispam settings as the business rules read them.
	/// </summary>
	public interface IAntispamConfigurationProvider
	{
		event Action OnRecipientAddressWhiteListChanged;

		event Action OnSenderWhitelistAddressChanged;

		event Action OnAntispamBlackListSettingsChanged;

		event Action OnMassMailSenderWhitelistAddressChanged;

		event Action OnMassMailRecipientWhitelistAddressChanged;

		IAntispamGeneralSettings GeneralSettings { get; }

		IAntispamAdvancedSettings2 AdvancedSettings { get; }

		Configuration.SecurityForExchange.Updates.IAntispamUpdateStatusSubset UpdateStatus { get; }

		bool IsSilentOutboundAntispamDetectionEnabled { get; }

		IEnumerable<string> AntispamReceiversWhiteList { get; }

		IEnumerable<string> AntispamSenderWhitelist { get; }

		IEnumerable<string> SenderIpAddressBlacklist { get; }

		IEnumerable<string> SenderEmailAddressBlacklist { get; }

		IEnumerable<string> MassMailSenderAddressWhiteList { get; }

		IEnumerable<string> MassMailRecipientAddressWhiteList { get; }

		bool UseStandardPhishingChecker { get; }

		bool UseWmufPhishingChecker { get; }

		TimeSpan Timeout { get; }

		long MaximumMessageSizeInBytes { get; }

		/// <summary>
		/// Takes any of the seven AntispamVerdict values, Clean included, and gives the action set
		/// up for that verdict.
		/// </summary>
		IAntispamAction GetActionFor(AntispamVerdict antispamVerdict);

		KasConfiguration CreateKasConfiguration();

		bool ShouldUseCloud();

		bool AreExternalServicesAllowed();

		IEnumerable<string> GetClientIPWhitelist();

		FilterOption[] CreateFilterOptions();

		FilterOption GetFilterOptionForOutboundMessage(bool isMessageOutbound);
	}
}

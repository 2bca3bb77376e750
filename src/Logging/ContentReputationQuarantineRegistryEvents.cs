/*
 * Names the log events for a content reputation record added or removed.
 */
namespace BusinessRules.Antispam.Logging
{
	public enum ContentReputationQuarantineRegistryEvents
	{
		ContentReputationMessageAdded,
		ContentReputationMessageRemoved
	}
}

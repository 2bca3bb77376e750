namespace BusinessRules.Antispam.Statistics
{
	/// <summary>
	/// The verdict a statistics record is counted under. The engine verdicts have the numbers of the
	/// engine statuses they stand for, so an engine status converts to its verdict by a cast.
	/// </summary>
	public enum AntispamVerdictForStatistics
	{
		JALSANOR_STATUS_NOT_DETECTED = 0,
		JALSANOR_STATUS_SPAM = 1,
		JALSANOR_STATUS_PROBABLE_SPAM = 2,
		JALSANOR_STATUS_FORMAL = 3,
		JALSANOR_STATUS_BLACKLISTED = 4,
		JALSANOR_STATUS_MASS_MAIL = 5,
		JALSANOR_STATUS_TRUSTED = 6,
		JALSANOR_STATUS_CHECKING_IS_NOT_COMPLETE = 7,
		JALSANOR_STATUS_ERROR = 8,
		JALSANOR_STATUS_BAD_FORMAT = 9,
		JALSANOR_STATUS_SUSPICIOUS = 10,
		JALSANOR_STATUS_PHISHING = 11,
		PHISHING,
		KSN_SPAM,
		KSN_PHISHING
	}
}

namespace BusinessRules.Antispam
{
	/// <summary>
	/// The verdict on a scanned message that the actions are chosen by.
	/// </summary>
	public enum AntispamVerdict
	{
		Clean,
		Spam,
		ProbableSpam,
		Formal,
		Blacklisted,
		MassMail,
		Phishing
	}
}

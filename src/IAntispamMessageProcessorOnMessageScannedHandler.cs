namespace BusinessRules.Antispam
{
	/// <summary>
	/// Marks a handler of the message processor's MessageScanned event.
	/// </summary>
	public interface IAntispamMessageProcessorOnMessageScannedHandler
	{
	}
}

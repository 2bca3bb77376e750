/*
 * Its one value names the event of an outbound mail being detected.
 */
namespace BusinessRules.Antispam.OnScanActions
{
    public enum AntispamOutboundMailEvents
    {
        OutboundMailDetected
    }
}

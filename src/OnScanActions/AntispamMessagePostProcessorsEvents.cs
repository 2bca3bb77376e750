/*
 * Names the events of a message's Scl or subject being modified.
 */
namespace BusinessRules.Antispam.OnScanActions
{
    public enum AntispamMessagePostProcessorsEvents
    {
        MessageSclWasModified,
        MessageSubjectWasModified
    }
}

namespace BusinessRules.Antispam.ContentReputation
{
    /// <summary>
    /// Where a deferred message stands: Clean is never deferred, then Defer, PendingRescan and
    /// WasRescanned follow one another.
    /// </summary>
    public enum MessageState
    {
        Clean,
        Defer,
        PendingRescan,
        WasRescanned
    }
}

namespace welreTix.netcore.Data
{
    /// <summary>
    /// Kind of change in a device change history item.
    /// </summary>
    public enum HistoryItemChangeType
    {
        Unknown,
        Added,
        Changed,
        Deleted
    }
}

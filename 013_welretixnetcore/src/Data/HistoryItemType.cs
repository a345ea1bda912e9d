namespace welreTix.netcore.Data
{
    /// <summary>
    /// Kind of device change history item.
    /// </summary>
    public enum HistoryItemType
    {
        Unknown,
        Hardware,
        Software
    }
}

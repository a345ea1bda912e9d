namespace welreTix.netcore.Enum
{
    /// <summary>
    /// Kind of network adapter.
    /// </summary>
    public enum AdapterType
    {
        Ethernet,
        Wireless,
        Virtual,
        Other
    }
}

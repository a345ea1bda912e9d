namespace welreTix.netcore.Enum
{
    /// <summary>
    /// Connection state of a network adapter.
    /// </summary>
    public enum NetworkStatus
    {
        Connected,
        Disconnected,
        Unknown
    }
}

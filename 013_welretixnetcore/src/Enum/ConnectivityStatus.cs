namespace welreTix.netcore.Enum
{
    /// <summary>
    /// Operational state of a network adapter.
    /// </summary>
    public enum ConnectivityStatus
    {
        UP,
        Down,
        Unknown
    }
}

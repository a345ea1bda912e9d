namespace welreTix.netcore.Data
{
    /// <summary>
    /// Network an adapter is connected to.
    /// </summary>
    public enum NetworkCategory
    {
        LAN,
        WAN,
        Unknown
    }
}

namespace welreTix.netcore.Controller.UPNP.Base
{
    /// <summary>
    /// The IP protocol version a socket works with.
    /// </summary>
    public enum DeviceNetworkType
    {
        /// <summary>
        /// Sockets use IPv4 or IPv6 but never both.
        /// </summary>
        IPv4,
        IPv6
    }
}

namespace welreTix.RemoteHelper.Classes.IotHelper.RtspClientCreator;

/// <summary>
/// TPKT header.
/// Defined in RFC 1006.
/// </summary>
internal static class TpktHeader
{
    /// <summary>
    /// Always $
    /// </summary>
    public const int Id = 0x24;

    /// <summary>
    /// Header octets size.
    /// </summary>
    public const int Size = 4;
}

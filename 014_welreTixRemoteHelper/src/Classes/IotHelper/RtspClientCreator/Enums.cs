namespace welreTix.RemoteHelper.Classes.IotHelper.RtspClientCreator;

/// <summary>
/// This enum shadows System.StringComparison inside this namespace, so unqualified uses here bind
/// to this type.
/// </summary>
public enum StringComparison
{
    CurrentCulture,
    CurrentCultureIgnoreCase,
    InvariantCulture,
    InvariantCultureIgnoreCase,
    Ordinal,
    OrdinalIgnoreCase,
}

public enum FrameType
{
    Video = 0,
    Audio = 1
}
public enum RtpTransportProtocol
{
    /// <summary>
    /// Send packets with RTP protocol wrapped over the RTSP TCP connection.
    /// </summary>
    TCP,
    /// <summary>
    /// Send packets with default UDP protocol.
    /// </summary>
    UDP
}
/// <summary>
/// This is a flags enum where All equals Video | Audio (value 3), so test tracks with a mask or
/// HasFlag.
/// </summary>
[Flags]
public enum RequiredTracks
{
    /// <summary>
    /// Video track.
    /// </summary>
    Video = 1,
    /// <summary>
    /// Audio track.
    /// </summary>
    Audio = 2,
    /// <summary>
    /// Both audio and video tracks.
    /// </summary>
    All = Audio | Video
}
/// <summary>
/// Member names match the RTSP method tokens, including the underscores.
/// </summary>
internal enum RtspMethod
{
    OPTIONS,
    ANNOUNCE,
    DESCRIBE,
    REDIRECT,
    SETUP,
    GET_PARAMETER,
    SET_PARAMETER,
    PLAY,
    PLAY_NOTIFY,
    PAUSE,
    RECORD,
    TEARDOWN
}
public interface IRtspClient : IDisposable
{
    ConnectionParameters ConnectionParameters { get; }
    event EventHandler<RawFrame> FrameReceived;
    Task ConnectAsync(CancellationToken token);
    Task ReceiveAsync(CancellationToken token);
}

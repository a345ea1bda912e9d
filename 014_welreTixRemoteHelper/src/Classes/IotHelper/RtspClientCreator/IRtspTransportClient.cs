using System.IO;
using System.Net;
using System.Threading;

namespace welreTix.RemoteHelper.Classes.IotHelper.RtspClientCreator;

/// <summary>
/// Interface to implement if you want to create your own RTSP client.
/// </summary>
internal interface IRtspTransportClient : IDisposable
{
    /// <summary>
    /// Connect to an RTP server.
    /// </summary>
    /// This task is completed after connection to server is done.
    Task ConnectAsync(CancellationToken token);

    /// <summary>
    /// Get IP endpoint of connected server.
    /// </summary>
    EndPoint RemoteEndPoint { get; }

    /// <summary>
    /// Get data stream of RTSP connection (TCP connection is persistent, UDP itself is connectionless).
    /// </summary>
    /// <returns>Data stream.</returns>
    Stream GetStream();

    /// <summary>
    /// Returns the response message; responseReadPortionSize is optional and defaults to 0.
    /// </summary>
    Task<RtspResponseMessage> EnsureExecuteRequest(
        RtspRequestMessage requestMessage, 
        CancellationToken token,
        int responseReadPortionSize = 0);

    /// <summary>
    /// Same shape as EnsureExecuteRequest, with responseReadPortionSize also defaulting to 0.
    /// </summary>
    Task<RtspResponseMessage> ExecuteRequest(
        RtspRequestMessage requestMessage,
        CancellationToken token,
        int responseReadPortionSize = 0);

    /// <summary>
    /// Unlike the execute methods, this task yields no response message.
    /// </summary>
    Task SendRequestAsync(RtspRequestMessage requestMessage, CancellationToken token);
}

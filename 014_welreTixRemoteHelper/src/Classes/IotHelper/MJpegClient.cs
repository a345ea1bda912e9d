using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace welreTix.RemoteHelper.Classes.IotHelper;

/// <summary>
/// Reads an MJPEG stream over HTTP and raises NewImage for every JPEG in it (from the FFD8 start
/// marker to the FFD9 end marker). As in RtspClient, the event data travels as the sender.
/// </summary>
public class MJpegClient : IVideoUser
{
    private CancellationTokenSource _token;
    public event EventHandler Started;
    public event EventHandler<NewImageReceived> NewImage;
    public event EventHandler Stoped;
    public event EventHandler Broken;

    /// <summary>
    /// Returns after the stream ended (true) or could not be read (false).
    /// </summary>
    public async Task<bool> Start(string url, string userName, string password, bool isProxy, string domainName = null)
    {
        _token = new CancellationTokenSource();
        using HttpClientHandler handler = new HttpClientHandler { Credentials = new NetworkCredential(userName, password, domainName), UseProxy = isProxy };
        using HttpClient client = new HttpClient(handler) { Timeout = Timeout.InfiniteTimeSpan };
        try
        {
            using HttpResponseMessage response = await client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, _token.Token);
            response.EnsureSuccessStatusCode();
            using Stream stream = await response.Content.ReadAsStreamAsync(_token.Token);
            Started?.Invoke(this, null);
            using MemoryStream image = new MemoryStream();
            byte[] buffer = new byte[16384];
            int last = -1;
            bool inImage = false;
            int read;
            while ((read = await stream.ReadAsync(buffer, 0, buffer.Length, _token.Token)) > 0)
            {
                for (int i = 0; i < read; i++)
                {
                    int current = buffer[i];
                    if (!inImage && last == 0xFF && current == 0xD8)
                    {
                        inImage = true;
                        image.SetLength(0);
                        image.WriteByte(0xFF);
                    }
                    if (inImage)
                    {
                        image.WriteByte((byte)current);
                        if (last == 0xFF && current == 0xD9)
                        {
                            inImage = false;
                            NewImage?.Invoke(new NewImageReceived { Image = image.ToArray(), DateStamp = DateTime.Now }, null);
                        }
                    }
                    last = current;
                }
            }
            Stoped?.Invoke(new EndMessage { IsStoped = false, DateStamp = DateTime.UtcNow }, null);
            return true;
        }
        catch (OperationCanceledException)
        {
            Stoped?.Invoke(new EndMessage { IsStoped = true, DateStamp = DateTime.UtcNow }, null);
            return true;
        }
        catch (Exception ex)
        {
            Broken?.Invoke(new BrokenMessage { Message = ex.Message }, null);
            return false;
        }
    }

    public async Task<bool> Stop()
    {
        _token?.Cancel();
        return true;
    }
}

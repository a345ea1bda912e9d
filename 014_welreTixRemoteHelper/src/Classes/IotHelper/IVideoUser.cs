using System.Threading.Tasks;
using System;

namespace welreTix.RemoteHelper.Classes.IotHelper;

/// <summary>
/// Video source whose start, frames, stop and failure are reported only through these events.
/// </summary>
public interface IVideoUser
{
    event EventHandler Started;
    event EventHandler<NewImageReceived> NewImage;

    event EventHandler Stoped;
    event EventHandler Broken;

    Task<bool> Start(string url, string userName, string password, bool isProxy, string domainName = null);
    Task<bool> Stop();
}

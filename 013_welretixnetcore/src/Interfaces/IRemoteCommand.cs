using welreTix.netcore.Data.RemoteObjects.RemoteEnums;

namespace welreTix.netcore.Interfaces
{
    /// <summary>
    /// Starts the remote helper in a user session of the platform.
    /// </summary>
    public interface IRemoteCommand
    {
        bool StartProcess(nint display, string path, SessionsEnum session);
        string CreateNewVisibleSession(string uname, string domainnme, string pwd, string option);
    }
}

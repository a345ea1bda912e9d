namespace welreTix.netcore.Data.RemoteObjects
{
    /// <summary>
    /// Interaction with the user of a session (a thread of the user's desktop).
    /// </summary>
    public interface IUserInteractivity
    {
    }
}

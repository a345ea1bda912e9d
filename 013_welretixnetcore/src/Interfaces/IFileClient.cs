namespace welreTix.netcore.Interfaces
{
    /// <summary>
    /// Reads and writes the agent's small state files.
    /// </summary>
    public interface IFileClient
    {
        bool CreateFile(string subPath, string name, string value);
        bool UpdateFile(string subPath, string name, string value);
        string GetFile(string subPath, string name);
    }
}

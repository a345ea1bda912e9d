namespace welreTix.netcore.Data.RemoteObjects.Files
{
    /// <summary>
    /// Direction of a file transfer.
    /// </summary>
    public enum Way
    {
        Upload,
        Download
    }
}

namespace welreTix.netcore.Data
{
    /// <summary>
    /// Unit of a watched file size.
    /// </summary>
    public enum FileSizeUnit
    {
        KB,
        MB,
        GB
    }
}

namespace welreTix.netcore.Enum
{
    /// <summary>
    /// Operating system family of a device.
    /// </summary>
    public enum OSType
    {
        Windows,
        Linux,
        Mac,
        MacOS
    }
}

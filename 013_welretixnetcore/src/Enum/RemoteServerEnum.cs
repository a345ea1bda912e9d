namespace welreTix.netcore.Enum
{
    /// <summary>
    /// Remote server a device is assigned to.
    /// </summary>
    public enum RemoteServerEnum
    {
        RustDesk,
        Signalling,
        Turn
    }
}

namespace welreTix.netcore.Enum
{
    /// <summary>
    /// Kind of power report sent with a device.
    /// </summary>
    public enum PowerReporType
    {
        Energy,
        Battery,
        Sleep
    }
}

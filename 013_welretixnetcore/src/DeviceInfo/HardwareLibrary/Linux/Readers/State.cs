namespace welreTix.netcore.DeviceInfo.HardwareLibrary.Linux.Readers
{
    /// <summary>
    /// Power state of the machine as auth.log tells it.
    /// </summary>
    public enum State
    {
        Undefined,
        Started,
        ShutDown,
        Reboot
    }

    /// <summary>
    /// Power state values the backend stores for a start (On) and a power-off (Off, as ShutdownWriter sends it).
    /// </summary>
    public enum PowerStateEnum
    {
        Off,
        On
    }
}

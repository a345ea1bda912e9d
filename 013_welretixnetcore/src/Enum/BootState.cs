namespace welreTix.netcore.Enum
{
    /// <summary>
    /// Win32_ComputerSystem.ChassisBootupState.
    /// </summary>
    public enum BootState
    {
        Other = 1,
        Unknown = 2,
        Safe = 3,
        Warning = 4,
        Critical = 5,
        NonRecoverable = 6
    }
}

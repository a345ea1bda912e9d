namespace welreTix.netcore.Enum
{
    /// <summary>
    /// Win32_Fan.Availability (Reboot is the power-cycle state).
    /// </summary>
    public enum FanAvailabilityEnum
    {
        Other = 1,
        Unknown = 2,
        RunningOrFullPower = 3,
        Warning = 4,
        In_Test = 5,
        NotApplicable = 6,
        PowerOff = 7,
        OffLine = 8,
        OffDuty = 9,
        Degraded = 10,
        NotInstalled = 11,
        InstallError = 12,
        Reboot = 16
    }
}

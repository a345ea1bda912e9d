namespace welreTix.netcore.Enum
{
    /// <summary>
    /// Win32_ComputerSystem.PCSystemType.
    /// </summary>
    public enum PcRole
    {
        Unspecified = 0,
        Desktop = 1,
        Mobile = 2,
        Workstation = 3,
        Enterprise_Server = 4,
        SOHO_Server = 5,
        Appliance_PC = 6,
        Performance_Server = 7,
        Maximum = 8
    }
}

namespace welreTix.netcore.Enum
{
    /// <summary>
    /// Processor architecture of a device.
    /// </summary>
    public enum ArchitectureEnum
    {
        X86,
        X64,
        Arm,
        Arm64,
        X16
    }
}

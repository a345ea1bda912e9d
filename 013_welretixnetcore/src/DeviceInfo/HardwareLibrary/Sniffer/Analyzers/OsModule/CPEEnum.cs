namespace welreTix.netcore.DeviceInfo.HardwareLibrary.Sniffer.Analyzers.OsModule
{
    /// <summary>
    /// Part kinds in a CPE name: application, hardware or operating system.
    /// </summary>
    public enum CPEEnum
    {
        /// <summary>
        /// Id for application
        /// </summary>
        Application,
        /// <summary>
        /// Id for hardware platform
        /// </summary>
        HardwarePlatform,
        /// <summary>
        /// Id for operation system
        /// </summary>
        OperationSystem
    }
}

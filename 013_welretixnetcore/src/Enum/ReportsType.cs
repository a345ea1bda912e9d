namespace welreTix.netcore.Enum
{
    /// <summary>
    /// Kind of report a device sends.
    /// </summary>
    public enum ReportsType
    {
        HardwareReport,
        SoftwareReport,
        ServiceReport,
        Service,
        ProcessReport,
        DriverReport,
        UsageReport,
        GpoReport,
        AdReport,
        SnmpService,
        IntelSysInfoReport,
        EvoltBackupReport
    }
}

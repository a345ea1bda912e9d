namespace welreTix.netcore.Enum
{
    /// <summary>
    /// Kind of warn limit a device watches.
    /// </summary>
    public enum WarnLimitsEnum
    {
        CpuWarnlimit,
        RamWarnlimit,
        HddWarnlimit,
        TempWarnlimit,
        HddTempWarnLimit,
        FanSpeedLimit,
        AccuLimit,
        Custom
    }
}

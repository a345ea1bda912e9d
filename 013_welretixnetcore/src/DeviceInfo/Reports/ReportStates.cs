namespace welreTix.netcore.DeviceInfo.Reports
{
    /// <summary>
    /// State of a remote service as a report gives it (Null: not known).
    /// </summary>
    public enum ServiceStates
    {
        Null
    }

    /// <summary>
    /// How a basic device answered the last report request.
    /// </summary>
    public enum LastState
    {
    }

    /// <summary>
    /// Kind of a basic device's report.
    /// </summary>
    public enum ReportSubType
    {
    }
}

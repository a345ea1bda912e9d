namespace welreTix.netcore.Data
{
    /// <summary>
    /// Hardware type of a device (same order as the timetracking library).
    /// </summary>
    public enum DeviceType
    {
        Workstation,
        Server,
        VirtualServer,
        Mobile,
        Iot,
        iDS,
        Unassigned,
        NotLicensed
    }
}

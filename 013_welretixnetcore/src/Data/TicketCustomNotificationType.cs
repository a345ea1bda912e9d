namespace welreTix.netcore.Data
{
    /// <summary>
    /// Kind of custom ticket notification a device raises.
    /// </summary>
    public enum TicketCustomNotificationType
    {
        None,
        NoSpecification,
        Watcher,
        USBWatcher,
        FileWatcher,
        EventlogWatcher,
        RaidWatcher,
        ProcessStop,
        ServiceStart,
        AntiVirus,
        AdminLogon,
        Deployment,
        DeviceManager,
        RemovedPrinter,
        HyperV,
        Proxmox,
        SPD,
        ActionButtonId,
        ManAnDeviceBatteryWarning,
        ManAnDeviceConnectionWarning,
        vPro
    }
}

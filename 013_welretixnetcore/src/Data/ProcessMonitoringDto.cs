/*
 * Holds per-device process monitoring data; the current processes and the blacklist each travel as
 * one string. ProcessMonitoringData pairs one process name with a kill flag.
 */
using welreTix.netcore.Enum;
using System;

namespace welreTix.netcore.Data;

public class ProcessMonitoringDto
{
    public Guid DeviceId { get; set; }
    public string CurrentProcesses { get; set; }
    public string ProcessBlacklist { get; set; }
    public DateTime LastUpdate { get; set; }
}

public class ProcessMonitoringData
{
    public string ProcessName { get; set; }
    public bool KillProcess { get; set; }
}

/*
 * A short process entry with display name, internal name, path and a monitoring-active flag.
 */
namespace welreTix.netcore.Data;

public class ShortDeviceProzessModel
{
    public string ProcessName { get; set; }
    public string InternalProcessName { get; set; }
    public string ProcessPath { get; set; }
    public bool IsMonitoringActive { get; set; }
}

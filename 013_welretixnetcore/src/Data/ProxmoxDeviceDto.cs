using welreTix.netcore.Enum;
using System;
using System.Text.Json.Serialization;

namespace welreTix.netcore.Data;

public class ProxmoxDeviceDto
{
    /// <summary>
    /// Virtual Machine Intern ID. Cluster eindeutig über alle Nodes hinweg.
    /// </summary>
    public string SerialNumber { get; set; }

    public string DeviceName { get; set; }

    public ProxmoxRunningState RunningState { get; set; }

    /// <summary>
    /// Memory and Disk are strings with no unit or number format fixed here.
    /// </summary>
    public string Memory { get; set; }

    public string Disk { get; set; }

    public bool CheckDeviceState { get; set; }

    /// <summary>
    /// System.Text.Json skips Incident both when writing and when reading JSON.
    /// </summary>
    [JsonIgnore]
    public bool Incident { get; set; }
}

/*
 * Describes one report entry by name, description, category and method, with a severity held as a
 * ValnEnum value.
 */
using static System.Net.Mime.MediaTypeNames;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary.Sniffer.Scripts.Hardenning;

public class ReportData
{
    public string Name { get; set; }
    public string Description { get; set; }
    public string Category { get; set; }
    public string Method { get; set; }
    public ValnEnum Severity { get; set; }
}

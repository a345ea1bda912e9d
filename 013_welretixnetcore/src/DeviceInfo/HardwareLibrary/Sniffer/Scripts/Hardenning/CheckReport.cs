/*
 * Groups report entries under one category, with Data started as an empty list.
 */
using System.Collections.Generic;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary.Sniffer.Scripts.Hardenning;

public class CheckReport
{
    public string Category { get; set; }
    public List<ReportData> Data { get; set; }

    public CheckReport()
    {
        Data = new List<ReportData>();
    }

}

/*
 * One installed-program entry; InstallDate keeps its default value when no parsable date was
 * found.
 */
using System;

namespace welreTix.netcore.DeviceInfo.Reports.JsonClasses;

public class SoftwareReportBase
{
    public string? Publisher { get; set; }
    public string? Version { get; set; }
    public string Name { get; set; }
    public bool Isx64 { get; set; }
    public string? SilentUninstallPath { get; set; }
    public DateTimeOffset InstallDate { get; set; }
}

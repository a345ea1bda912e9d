using Microsoft.Extensions.Logging.Abstractions;
using Newtonsoft.Json;
using welreTix.netcore;
using welreTix.netcore.Data;
using welreTix.netcore.DeviceInfo;
using welreTix.netcore.DeviceInfo.HardwareLibrary.Linux.Readers;
using welreTix.netcore.DeviceInfo.Reports;
using welreTix.netcore.Enum;

/// <summary>
/// The Linux agent's device data, read on this machine by DeviceInfo_Linux as registration, the device tick and the
/// warn-limit list read it.
/// </summary>
public class DeviceInfoTests
{
    private static readonly string HostName = File.ReadLines("/etc/hostname").First();

    /// <summary>
    /// MemTotal of /proc/meminfo in kB, times 1000 as the agent sends it.
    /// </summary>
    private static long MemTotal()
    {
        var line = File.ReadLines("/proc/meminfo").First(x => x.StartsWith("MemTotal:"));
        return long.Parse(line.Split(' ', StringSplitOptions.RemoveEmptyEntries)[1]) * 1000;
    }

    private static DeviceInfo_Linux NewDeviceInfo()
    {
        GlobalData.logger = NullLogger<object>.Instance;
        GlobalData.CurrentDeviceData = new DeviceDto();
        return new DeviceInfo_Linux(NullLogger<DeviceInfo_Linux>.Instance);
    }

    [Fact]
    public void GetDeviceInfo_ReadsNameOsCpuAndMemoryOfThisMachine()
    {
        var device = NewDeviceInfo().GetDeviceInfo();

        var osName = File.ReadLines("/etc/os-release").First(x => x.StartsWith("NAME=")).Split('=')[1].Trim('"');
        var cpuModel = File.ReadLines("/proc/cpuinfo").First(x => x.StartsWith("model name")).Split(':')[1].Trim();

        Assert.Equal(HostName, device.Name);
        Assert.Equal(osName, device.OperatingSystem);
        Assert.Equal(cpuModel, device.CpuType);
        Assert.Equal(MemTotal(), device.PhysicalRamSize);
        Assert.Equal(AgentOsType.Linux, device.AgentOsType);
        Assert.False(string.IsNullOrEmpty(device.NodeId));
    }

    [Fact]
    public void UpdateInfo_SendsWhatDiffersFromTheServersDevice_WithTheMountedDisks()
    {
        var deviceInfo = NewDeviceInfo();

        var changed = deviceInfo.UpdateInfo(new DeviceDto { Name = "other", PhysicalRamSize = 1 });
        Assert.Equal(HostName, changed.Name);
        Assert.Equal(MemTotal(), changed.PhysicalMemory);
        var root = changed.Driver.First(x => x.DriveLetter.StartsWith("/dev/"));
        Assert.True(root.MemoryCapacity > 0 && root.MemoryUsed > 0 && root.MemoryUsed <= root.MemoryCapacity);

        // What the server already holds is not sent again.
        var same = deviceInfo.UpdateInfo(new DeviceDto { Name = HostName, PhysicalRamSize = MemTotal(), Architecture = changed.Architecture ?? GlobalData.CurrentDeviceData.Architecture });
        Assert.Null(same.Name);
        Assert.Null(same.PhysicalMemory);
    }

    [Fact]
    public void GetAvailableWarnlimits_OffersMemoryAndOneLimitPerMountedDiskWithItsUse()
    {
        var limits = NewDeviceInfo().GetAvailableWarnlimits();

        // The disk mounted at / and its use as statvfs gives it (df counts the same way).
        var rootSource = File.ReadLines("/proc/mounts").Select(x => x.Split(' ')).First(x => x[1] == "/" && x[0].StartsWith("/dev/"))[0];
        var root = new DriveInfo("/");
        double used = (root.TotalSize - root.TotalFreeSpace) * 100d / root.TotalSize;

        Assert.Contains(limits, x => x.Type == WarnLimitsEnum.RamWarnlimit);
        var disk = Assert.Single(limits, x => x.Type == WarnLimitsEnum.HddWarnlimit && x.HddInfo == rootSource);
        Assert.InRange(disk.CurrentValue, used - 1, used + 1);
    }

    [Fact]
    public void ServiceReport_ListsTheServicesOfThisMachine_WithoutTheWindowsServiceManager()
    {
        GlobalData.logger = NullLogger<object>.Instance;

        Assert.NotNull(new ServiceReportWindows().GetReportJson());
    }

    [Fact]
    public void SoftwareReport_ListsTheInstalledPackagesOfThisMachine()
    {
        GlobalData.logger = NullLogger<object>.Instance;
        var version = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("dpkg-query", "-W -f=${Version} dpkg") { RedirectStandardOutput = true }).StandardOutput.ReadToEnd();

        var packages = JsonConvert.DeserializeObject<List<SoftwareReportBase>>(new SoftwareReportLinux().GetReportJson());

        Assert.Equal(version, Assert.Single(packages, x => x.Name == "dpkg").Version);
    }

    [Fact]
    public void SoftwareReport_LeavesOutARemovedPackageWhoseConfigFilesStay()
    {
        var record = new[] { "Package: nano", "Status: deinstall ok config-files", "Version: 7.2-1", "Description: small editor" };

        Assert.Null(SoftwareReportBase.Transform(record));
    }

    [Fact]
    public void ReportSchedule_AfterSeveralMissedIntervals_IsDueOnce()
    {
        var key = "Report::Test" + Guid.NewGuid();
        Assert.True(welreTix.netcore.Helper.ReportScheduleHelper.IsDue(key, TimeSpan.FromSeconds(2)));
        Thread.Sleep(5000);

        Assert.True(welreTix.netcore.Helper.ReportScheduleHelper.IsDue(key, TimeSpan.FromSeconds(2)));
        Assert.False(welreTix.netcore.Helper.ReportScheduleHelper.IsDue(key, TimeSpan.FromSeconds(2)));
    }
}

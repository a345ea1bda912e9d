using Microsoft.Extensions.Logging.Abstractions;
using welreTix.netcore.Data;
using welreTix.netcore.TestOnly.SSHCommunication.SecurePointUTMModels;
using welreTix.netcore.Watcher;

namespace welreTix.netcore.Tests;

// The basic-device watcher reads an appliance's state over SSH ("system info") into BasicInfo
// (Comunicator.GetInfo) and hands it to the backend.
public class BasicDeviceInfoTests
{
    [Fact]
    public void SystemInfo_ReadsIdentityMemoryAndLoad_IncludingTheLastLine()
    {
        string output = "attribute|value\n" +
                        "---------+-----\n" +
                        "hostname|fw1\n" +
                        "productname|UTM\n" +
                        "licensed|expired 2026-01-01\n" +
                        "Mem Total|8388608\n" +
                        "Mem Avail|2097152\n" +
                        "Idle|90%\n" +
                        "Iowait|2%";

        var info = BasicInfo.TransformBasicData(output, DateTime.UtcNow);

        Assert.Equal("fw1", info.DeviceBase.HostName);
        Assert.Equal("UTM", info.DeviceBase.ProductName);
        Assert.False(info.Licenced);
        Assert.Equal(8, info.DeviceBase.Memory);
        Assert.Equal(25, info.MemoryAvailable);
        Assert.Equal(8, info.CpuLoad);
        Assert.Equal("Securepoint", info.Manufacturer);
        Assert.Null(BasicInfo.TransformBasicData("unknown command", DateTime.UtcNow));
    }

    // A DHCP device (the default) with a known MAC is first looked up in the neighbour table
    // through PowerShell; where PowerShell does not start (Linux), its power report still comes.
    [Fact]
    public void PowerReport_OfADhcpDeviceWithAMac_IsMade_WherePowerShellDoesNotStart()
    {
        GlobalData.logger ??= NullLogger<object>.Instance;

        var report = new DeviceTaskFacktory().GetNewPowerReport(new DeviceToPing { DeviceId = Guid.NewGuid(), DeviceLink = "127.0.0.1:9", MacAddress = "02:00:00:00:00:01" });

        Assert.Equal((int)welreTix.netcore.Enum.PowerState.Offline, report.PowerState);
    }
}

using welreTix.netcore.TestOnly.SSHCommunication.SecurePointUTMModels;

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
}

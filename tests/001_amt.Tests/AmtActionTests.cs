namespace welreTix.Tests.Amt;

using static AmtTool;

/// <summary>
/// The actions 013's AMTController sends, each through the tool and the device stand-in, with the
/// "&lt;action&gt;: &lt;result&gt;" line the tool appends to amtResult.txt.
/// </summary>
public class AmtActionTests
{
    private readonly AmtTool _amt = new AmtTool();

    [Fact]
    public void ConnectionCheck_WithoutAction_AnswersSuccess_BothTools()
    {
        Assert.Equal((0, "default: SUCCESS"), _amt.Run("welreTix.amt", User, Pass, "localhost"));
        Assert.Equal((0, "default: SUCCESS"), _amt.Run("welreTix.amtnew", User, Pass, "localhost"));
    }

    [Fact]
    public void SetDefaultPort_OpensKvmPort_BothTools()
    {
        Assert.Equal((0, "SetDefaultPort: SUCCESS"), _amt.Run("welreTix.amt", User, Pass, "localhost", "SetDefaultPort"));
        Assert.Equal((0, "SetDefaultPort: SUCCESS"), _amt.Run("welreTix.amtnew", User, Pass, "localhost", "SetDefaultPort"));
        Assert.True(_amt.Device().GetProperty("KvmInterfaceEnabled").GetBoolean());
    }

    [Fact]
    public void AlarmClock_SetThenDeleteAll()
    {
        string at = DateTime.Now.AddHours(1).ToString("yyyy-MM-ddTHH:mm:00");
        Assert.Equal((0, "AlarmClock: SUCCESS"), _amt.Run("welreTix.amtnew", User, Pass, "localhost", "AlarmClock", at));
        Assert.Equal(1, _amt.Device().GetProperty("Alarms").GetArrayLength());
        Assert.Equal((0, "DeleteAlarmClocks: SUCCESS"), _amt.Run("welreTix.amtnew", User, Pass, "localhost", "DeleteAlarmClocks"));
        Assert.Equal(0, _amt.Device().GetProperty("Alarms").GetArrayLength());
    }

    [Fact]
    public void PowerState_OffThenOn()
    {
        Assert.Equal((0, "PowerState: SUCCESS"), _amt.Run("welreTix.amt", User, Pass, "localhost", "PowerState", "HardOff"));
        // Powering up only succeeds on a device that really is off.
        Assert.Equal((0, "PowerState: SUCCESS"), _amt.Run("welreTix.amt", User, Pass, "localhost", "PowerState", "On"));
        Assert.Equal("On", _amt.Device().GetProperty("PowerState").GetString());
    }

    [Fact]
    public void SetNextBootSource_SetsBootAndCyclesPower_BothTools()
    {
        Assert.Equal((0, "SetNextBootSource: SUCCESS"), _amt.Run("welreTix.amt", User, Pass, "localhost", "SetNextBootSource"));
        Assert.Equal("PrimaryRemovableMediaDrive", _amt.Device().GetProperty("LastBootSource").GetString());
        Assert.Equal((0, "SetNextBootSource: SUCCESS"), _amt.Run("welreTix.amtnew", User, Pass, "localhost", "SetNextBootSource"));
        Assert.Equal("DISK", _amt.Device().GetProperty("LastBootSource").GetString());
    }

    [Fact]
    public void WifiProfile_SetThenDelete()
    {
        Assert.Equal((0, "SetWifiProfile: SUCCESS"), _amt.Run("welreTix.amtnew", User, Pass, "localhost", "SetWifiProfile", "Office", "OfficeNet", "wifi-secret"));
        Assert.Equal("OfficeNet", _amt.Device().GetProperty("WifiProfiles")[0].GetProperty("SSID").GetString());
        Assert.Equal((0, "DeleteWifiProfile: SUCCESS"), _amt.Run("welreTix.amtnew", User, Pass, "localhost", "DeleteWifiProfile", "Office"));
        Assert.Equal(0, _amt.Device().GetProperty("WifiProfiles").GetArrayLength());
    }

    [Fact]
    public void UpdateAdmin_NextRunNeedsTheNewAccount()
    {
        Assert.Equal((0, "UpdateAdmin: SUCCESS"), _amt.Run("welreTix.amt", User, Pass, "localhost", "UpdateAdmin", "admin2", "N3w-Passw0rd"));
        Assert.Equal(1, _amt.Run("welreTix.amt", User, Pass, "localhost").exitCode);
        Assert.Equal((0, "default: SUCCESS"), _amt.Run("welreTix.amt", "admin2", "N3w-Passw0rd", "localhost"));
    }

    [Fact]
    public void UnreachableHost_IsRefused()
    {
        var (exitCode, result) = _amt.Run("welreTix.amt", User, Pass, "no-such-host.invalid", "SetDefaultPort");
        Assert.Equal(1, exitCode);
        Assert.Contains("ManageabilityException", result);
    }
}

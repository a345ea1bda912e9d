namespace welreTix.Tests.Amt;

using static AmtTool;

// Storage redirection and one-click recovery poll the device every 5-10 s: one class each, so
// xunit runs them side by side.

public class AmtStorageRedirectionTests
{
    [Fact]
    public void StorageRedirection_ServesImageUntilDeviceCloses()
    {
        var amt = new AmtTool();
        string image = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".iso");
        File.WriteAllBytes(image, new byte[200000]);
        Assert.Equal((0, "StorageRedirection: SUCCESS"), amt.Run("welreTix.amtnew", User, Pass, "localhost", "StorageRedirection", image));
    }
}

public class AmtStorageRedirectionBootTests
{
    [Fact]
    public void StorageRedirectionBoot_BootsFromImage()
    {
        var amt = new AmtTool();
        string image = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".iso");
        File.WriteAllBytes(image, new byte[200000]);
        Assert.Equal((0, "StorageRedirectionBoot: SUCCESS"), amt.Run("welreTix.amtnew", User, Pass, "localhost", "StorageRedirectionBoot", image));
        Assert.Equal("IDERCDorDVD", amt.Device().GetProperty("LastBootSource").GetString());
        // The redirection log it subscribed to is released when the command ends.
        Assert.Null(amt.Device().GetProperty("LogSubscription").GetString());
    }
}

public class AmtOcrTests
{
    [Fact]
    public void SetOCR_BootsRecoveryImage_WithOptionsAndUser()
    {
        var amt = new AmtTool();
        string image = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".iso");
        File.WriteAllBytes(image, new byte[1000]);
        // As 013 sends it: target, options, then "u=".
        Assert.Equal((0, "SetOCR: SUCCESS"), amt.Run("welreTix.amtnew", User, Pass, "localhost", "SetOCR", image, "wipe,verify", "u=tech"));
        var device = amt.Device();
        Assert.Equal("OCR:" + image, device.GetProperty("LastBootSource").GetString());
        Assert.Equal(new[] { "Username=tech", "wipe", "verify" }, device.GetProperty("OcrOptions").EnumerateArray().Select(o => o.GetString()));
    }
}

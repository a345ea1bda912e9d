using System.Diagnostics;

namespace welreTix.Tests.Geolocation;

public class GeolocationTests
{
    // welreTix.geolocation prints the position its location sensor reports; the sensor stand-in
    // reads it from WELRETIX_GEO_POSITION.
    private static string Run(string position)
    {
        var dll = Path.Combine(AppContext.BaseDirectory, "welreTix.geolocation.dll");
        var startInfo = new ProcessStartInfo("dotnet", $"\"{dll}\"") { UseShellExecute = false, RedirectStandardOutput = true };
        if (position == null)
        {
            startInfo.Environment.Remove("WELRETIX_GEO_POSITION");
        }
        else
        {
            startInfo.Environment["WELRETIX_GEO_POSITION"] = position;
        }
        using var process = Process.Start(startInfo);
        string output = process.StandardOutput.ReadToEnd();
        Assert.True(process.WaitForExit(30000));
        return output;
    }

    [Fact]
    public void PositionGiven_PrintsIt()
    {
        Assert.Equal("52.52, 13.405", Run("52.52,13.405"));
    }

    [Fact]
    public void NoPosition_PrintsNothing()
    {
        Assert.Equal(string.Empty, Run(null));
    }
}

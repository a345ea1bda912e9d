using System.Diagnostics;

namespace welreTix.Tests.AdminConsole;

public class AdminCheckTests
{
    [Fact]
    public void Started_ExitsWith42()
    {
        // 005 starts welreTix.admincheck and reads exit code 42 as "admin helper ran".
        var dll = Path.Combine(AppContext.BaseDirectory, "welreTix.admincheck.dll");
        using var process = Process.Start(new ProcessStartInfo("dotnet", $"\"{dll}\"") { UseShellExecute = false });
        Assert.True(process.WaitForExit(30000));
        Assert.Equal(42, process.ExitCode);
    }
}

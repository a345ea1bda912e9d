using System.Reflection;
using welreTix.agent_Updater;
using welreTix.agent_Updater.Controller;

namespace welreTix.Tests.AgentUpdater;

public class UpdateChecksTests
{
    static UpdateChecksTests()
    {
        GlobalData.logger = NLog.LogManager.GetLogger("tests");
    }

    private static object ParseInstaller(string latest, string host, string hash)
    {
        var rid = Environment.Is64BitOperatingSystem ? "win-x64" : "win-x86";
        var json = "{\"latest-release\":\"" + latest + "\",\"releases\":[{\"release-version\":\"" + latest + "\",\"windowsdesktop\":{\"files\":[" +
            "{\"name\":\"windowsdesktop-runtime-win.zip\",\"rid\":\"" + rid + "\",\"url\":\"https://" + host + "/a.zip\",\"hash\":\"" + hash + "\"}," +
            "{\"name\":\"windowsdesktop-runtime-win.exe\",\"rid\":\"" + rid + "\",\"url\":\"https://" + host + "/r.exe\",\"hash\":\"" + hash + "\"}]}}]}";
        var method = typeof(NetCoreUpdateController).GetMethod("ParseInstaller", BindingFlags.NonPublic | BindingFlags.Static);
        try
        {
            return method.Invoke(null, new object[] { json });
        }
        catch (TargetInvocationException ex)
        {
            throw ex.InnerException;
        }
    }

    // The solution builds for the runtime these tests run on.
    private static readonly string Channel = Environment.Version.Major + ".0.5";

    [Fact]
    public void RuntimeMetadata_SelectsTheDesktopRuntimeExeOfTheRequiredChannel()
    {
        var installer = ParseInstaller(Channel, "builds.dotnet.microsoft.com", new string('a', 128));
        var url = (string)installer.GetType().GetField("Url", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(installer);
        Assert.Equal("https://builds.dotnet.microsoft.com/r.exe", url);
    }

    [Fact]
    public void RuntimeMetadata_OfAnotherChannelOrHostOrHashIsRefused()
    {
        Assert.Throws<InvalidDataException>(() => ParseInstaller(Environment.Version.Major - 1 + ".0.5", "builds.dotnet.microsoft.com", new string('a', 128)));
        Assert.Throws<InvalidDataException>(() => ParseInstaller(Channel, "example.org", new string('a', 128)));
        Assert.Throws<InvalidDataException>(() => ParseInstaller(Channel, "builds.dotnet.microsoft.com", "abc"));
    }

    [Fact]
    public void MsiPackage_IsValidatedByItsSha256()
    {
        var file = Path.GetTempFileName();
        File.WriteAllText(file, "msi");
        var controller = new UpdateController();
        var validate = typeof(UpdateController).GetMethod("ValidateMsiPackage", BindingFlags.NonPublic | BindingFlags.Instance);
        var hash = controller.GetHashSha256(file);

        Assert.True((bool)validate.Invoke(controller, new object[] { file, hash }));
        Assert.False((bool)validate.Invoke(controller, new object[] { file, hash.ToLowerInvariant() }));
        File.Delete(file);
    }
}

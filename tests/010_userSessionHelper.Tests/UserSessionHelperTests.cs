using System.Diagnostics;
using System.Reflection;
using System.Text;
using System.Xml.Serialization;

namespace welreTix.Tests.UserSessionHelper;

/// <summary>
/// Shape in which 013 reads riData.xml (welreTix.netcore.Controller.DeploymentControllerHelper.ReturnInfo).
/// </summary>
public class ReturnInfo
{
    public int ReturnCode = 0;
    public string ReturnText;
}

// One class: every test shares the ServiceSecurity folder, so they run one after another.
public class UserSessionHelperTests
{
    // 013 writes transferScript.txt to and reads riData.xml from GlobalData.PATH_AGENT_DEPLOYMENTS,
    // Path.Combine(CommonApplicationData, "ServiceSecurity"); the agent creates the folder.
    private static readonly string Folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "ServiceSecurity");
    private static readonly string ScriptPath = Path.Combine(Folder, "transferScript.txt");
    private static readonly string ResultPath = Path.Combine(Folder, "riData.xml");

    private const string Script = "param($Name, [string[]]$Items, $Force)\n@{ ReturnCode = 7; ReturnString = \"$Name|$($Items.Count)|$($Force -is [bool])\" }";

    public UserSessionHelperTests()
    {
        Directory.CreateDirectory(Folder);
        File.Delete(ResultPath);
        File.WriteAllText(ScriptPath, Script);
    }

    private static string Run(string argument)
    {
        string dll = typeof(UserSessionHelperTests).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>()
            .Single(a => a.Key == "UserSessionHelperDll").Value;
        var startInfo = new ProcessStartInfo("dotnet") { UseShellExecute = false, RedirectStandardOutput = true };
        startInfo.ArgumentList.Add(dll);
        startInfo.ArgumentList.Add("-RunPowerShell");
        startInfo.ArgumentList.Add(argument);
        using var process = Process.Start(startInfo);
        string output = process.StandardOutput.ReadToEnd();
        Assert.True(process.WaitForExit(120000));
        return output;
    }

    private static ReturnInfo ReadResult()
    {
        using var reader = new StreamReader(ResultPath);
        return (ReturnInfo)new XmlSerializer(typeof(ReturnInfo)).Deserialize(reader);
    }

    [Fact]
    public void RunPowerShell_WithParameters_BindsThemByTypeAndWritesResult()
    {
        // As 013 sends it: the parameter list as JSON, Base64-encoded.
        string json = "[{\"Name\":\"Name\",\"Value\":\"Alice\",\"Type\":\"string\"},"
                    + "{\"Name\":\"Items\",\"Value\":\"a, b,c\",\"Type\":\"string[]\"},"
                    + "{\"Name\":\"Force\",\"Value\":\"True\",\"Type\":\"\"}]";
        Run(Convert.ToBase64String(Encoding.UTF8.GetBytes(json)));

        ReturnInfo result = ReadResult();
        Assert.Equal(7, result.ReturnCode);
        Assert.Equal("Alice|3|True", result.ReturnText);
        Assert.False(File.Exists(ScriptPath));
    }

    [Fact]
    public void RunPowerShell_NoParams_RunsScript()
    {
        Run("noparams");

        ReturnInfo result = ReadResult();
        Assert.Equal(7, result.ReturnCode);
        Assert.Equal("|0|False", result.ReturnText);
    }

    [Fact]
    public void RunPowerShell_ScriptThrows_WritesMinusOneWithMessage()
    {
        File.WriteAllText(ScriptPath, "throw 'broken script'");
        Run("noparams");

        ReturnInfo result = ReadResult();
        Assert.Equal(-1, result.ReturnCode);
        Assert.Contains("broken script", result.ReturnText);
        Assert.False(File.Exists(ScriptPath));
    }

    [Fact]
    public void RunPowerShell_BadBase64_PrintsErrorAndRunsNothing()
    {
        string output = Run("not*base64");

        Assert.Contains("FormatException", output);
        Assert.False(File.Exists(ResultPath));
        Assert.True(File.Exists(ScriptPath));
        File.Delete(ScriptPath);
    }
}

using System.Diagnostics;
using System.Text.Json;

namespace welreTix.Tests.Amt;

/// <summary>
/// Starts welreTix.amt / welreTix.amtnew as 013's AMTController does (user password host action …)
/// against the Intel AMT stand-in, whose device state lives in a folder of its own per test.
/// </summary>
internal sealed class AmtTool
{
    internal const string User = "admin";
    internal const string Pass = "P@ssw0rd!";

    // The tools append to amtResult.txt in the service folder (CommonApplicationData/ServiceSecurity).
    internal static readonly string ResultFile = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "ServiceSecurity", "amtResult.txt");

    private readonly string _deviceDir = Path.Combine(Path.GetTempPath(), "amt-tests", Guid.NewGuid().ToString("N"));

    internal string DeviceDir => _deviceDir;

    /// <summary>
    /// Runs a tool; returns its exit code and what it appended to the result file.
    /// </summary>
    internal (int exitCode, string result) Run(string tool, params string[] args)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(ResultFile));
        Directory.CreateDirectory(_deviceDir);
        long start = File.Exists(ResultFile) ? new FileInfo(ResultFile).Length : 0;

        var info = new ProcessStartInfo("dotnet") { UseShellExecute = false, RedirectStandardOutput = true, WorkingDirectory = _deviceDir };
        info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, tool + ".dll"));
        foreach (string arg in args)
        {
            info.ArgumentList.Add(arg);
        }
        info.Environment["INTEL_AMT_STANDIN_DIR"] = _deviceDir;

        // Event-log actions report to the agent's port: hold it against the tests that listen there.
        using IDisposable agentPort = AgentPortLock.Take();
        using Process process = Process.Start(info);
        process.StandardOutput.ReadToEndAsync();
        if (!process.WaitForExit(90000))
        {
            process.Kill(true);
            throw new TimeoutException($"{tool} {string.Join(' ', args)}");
        }

        string action = args.Length > 3 ? args[3] : "default";
        using var stream = new FileStream(ResultFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        stream.Seek(start, SeekOrigin.Begin);
        string appended = new StreamReader(stream).ReadToEnd();
        string line = appended.Split('\n').LastOrDefault(l => l.StartsWith(action + ": ") || l.Contains("Exception"));
        return (process.ExitCode, line?.Trim() ?? appended);
    }

    internal JsonElement Device()
    {
        return JsonDocument.Parse(File.ReadAllText(Path.Combine(_deviceDir, "device.json"))).RootElement;
    }
}

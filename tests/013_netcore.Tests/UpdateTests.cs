using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Microsoft.Extensions.Logging.Abstractions;
using welreTix.netcore;
using welreTix.netcore.Controller;
using welreTix.netcore.Data;
using welreTix.netcore.SocketInstance;
using welreTix.netcore.WebAPI;
using welreTix.Tests;
using WUApiLib;

/// <summary>
/// Windows updates through WindowsUpdateController against the WUApiLib stand-in (a catalogue the
/// test hands the host), and AMTController starting the AMT helper tools.
/// </summary>
[Collection("backend")]
public class UpdateTests : IDisposable
{
    private readonly BackendFixture _backend;
    private readonly string _dir = Directory.CreateTempSubdirectory("wua-").FullName;

    public UpdateTests(BackendFixture backend)
    {
        _backend = backend;
        WindowsUpdateAgent.Open(_dir);
        GlobalData.CurrentEnviroment = EnviromentState.Test;
        GlobalData.DeviceId = Guid.NewGuid();
        GlobalData.PATH_AGENT_WINDOWS_UPDATE_HISTORY = Path.Combine(_dir, "windows_update_history.xml");
        HardwareRestClient.CurrentToken = null;
        GlobalData.hardwareRestClient = new HardwareRestClient(NullLogger<object>.Instance);
        GlobalData.Connection ??= new ConnectionsMediator(NullLogger<ConnectionsMediator>.Instance, CancellationToken.None, 80);
    }

    public void Dispose() => Directory.Delete(_dir, true);

    /// <summary>Puts a pending update into the host's catalogue.</summary>
    private static Update Offer(string kb, DeploymentAction action = DeploymentAction.daInstallation)
    {
        var update = new Update
        {
            Title = $"Security update ({kb})",
            KbArticles = [kb.Substring(2)],
            DeploymentAction = action,
            IsUninstallable = true
        };
        WindowsUpdateAgent.Updates.Add(update);
        return update;
    }

    private static async Task<WindowsUpdateProgressData> Run(Func<WindowsUpdateController, IProgress<WindowsUpdateProgressData>, Task> operation)
    {
        WindowsUpdateProgressData result = null;
        var controller = new WindowsUpdateController(NullLogger<object>.Instance);
        await operation(controller, new SyncProgress(x => result = x));
        return result;
    }

    [Fact]
    public async Task FullUpdate_DownloadsAndInstallsThePendingUpdates_LeavesOptionalAndBlacklistedOnes()
    {
        var wanted = Offer("KB5000001");
        var optional = Offer("KB5000002", DeploymentAction.daOptionalInstallation);
        var blocked = Offer("KB5000003");
        _backend.Hand("api/device/GetDeviceUpdateInfoBlacklist", new[] { new { UpdateKbId = "KB5000003" } });

        var result = await Run((c, p) => c.InitializeWindowsUpdatesFullTask(p, new WindowsUpdateDelayData()));

        // The blacklisted update counts as left, so the run is not a plain success.
        Assert.False(result.Success);
        Assert.Equal(nameof(OperationResultCode.orcSucceededWithErrors), result.WuApiResult);
        Assert.Equal(wanted.Title, result.UpdatesToInstall);
        Assert.Contains(blocked.Title + ": Blacklist.", result.UpdatesLeft);
        Assert.True(wanted.IsDownloaded && wanted.IsInstalled);
        Assert.False(optional.IsInstalled || blocked.IsInstalled);
        var entry = Assert.Single(WindowsUpdateAgent.History);
        Assert.Equal((tagUpdateOperation.uoInstallation, OperationResultCode.orcSucceeded, wanted.UpdateID),
            (entry.Operation, entry.ResultCode, entry.UpdateID));
    }

    [Fact]
    public async Task SelectedUpdate_MatchesByKbNumberNotByTitle_AndUninstallNeedsAnUninstallableUpdate()
    {
        var target = Offer("KB5000010");
        Offer("KB5000011").Title = "Cumulative update 5000010 preview";
        _backend.Hand("api/device/GetDeviceUpdateInfoBlacklist", Array.Empty<object>());

        var install = await Run((c, p) => c.InitializeWindowsUpdatesTask(["KB5000010"], p, new WindowsUpdateDelayData()));

        Assert.True(install.Success);
        Assert.Equal(nameof(OperationResultCode.orcSucceeded), install.WuApiResult);
        Assert.Equal(target.Title, install.UpdatesToInstall);
        Assert.Equal(1, WindowsUpdateAgent.Updates.Count(x => x.IsInstalled));

        target.IsUninstallable = false;
        var refused = await Run((c, p) => c.InitializeWindowsUninstallUpdatesTask(["KB5000010"], p));
        Assert.Equal("NoEligibleUpdates", refused.WuApiResult);
        Assert.True(target.IsInstalled);

        target.IsUninstallable = true;
        var removed = await Run((c, p) => c.InitializeWindowsUninstallUpdatesTask(["5000010"], p));
        Assert.True(removed.Success);
        Assert.False(target.IsInstalled);
        Assert.Equal(tagUpdateOperation.uoUninstallation, WindowsUpdateAgent.History[^1].Operation);
    }

    /// <summary>
    /// The inventory lists a pending definition update (one of the recurring KB numbers) among the
    /// recurring updates, apart from the ordinary pending ones.
    /// </summary>
    [Fact]
    public async Task Inventory_ListsARecurringUpdateApart()
    {
        GlobalData.PATH_AGENT_LOCALCACHE = Path.Combine(_dir, "LocalDeviceCache.json");
        GlobalData.CurrentLocalCache = new LocalCacheController();
        GlobalData.CurrentLocalCache.InitLocalCache();
        var definitions = Offer("KB2267602");
        var ordinary = Offer("KB5000020");

        Assert.True(await new WindowsUpdateController(NullLogger<object>.Instance).UpdateDeviceInfoInDatabase());

        var inventory = GlobalData.CurrentLocalCache.ActualDeviceCache.LocalWindowsUpdateInfo;
        Assert.Contains(definitions.Title, inventory.RecurringUpdatesJson);
        Assert.DoesNotContain(definitions.Title, inventory.NotInstalledUpdatesJson);
        Assert.Contains(ordinary.Title, inventory.NotInstalledUpdatesJson);
    }

    [Fact]
    public void AMTController_StartsTheHelperOfTheGeneration_WithItsArguments_AndReadsItsExitCode()
    {
        GlobalData.logger = NullLogger<object>.Instance;
        // The helpers' paths are fixed under the agent home when AMTController is first used.
        string home = Directory.CreateTempSubdirectory("amt-home-").FullName;
        GlobalData.PATH_AGENT_HOME = home;
        string oldArgs = FakeTool(Path.Combine(home, "amt", "welreTix.amt.exe"), 0);
        string newArgs = FakeTool(Path.Combine(home, "amtnew", "welreTix.amtnew.exe"), 1);

        Assert.True(AMTController.ChangePowerState("deviceadmin", "pw", "host1", PowerState.HardOff));
        Assert.Equal(new[] { "deviceadmin", "pw", "host1", "PowerState", "HardOff" }, File.ReadAllLines(oldArgs));

        Assert.False(AMTController.SetDefaultPort("admin", "pw", "host1", true));
        Assert.Equal(new[] { "admin", "pw", "host1", "SetDefaultPort" }, File.ReadAllLines(newArgs));

        File.Delete(Path.Combine(home, "amt", "welreTix.amt.exe"));
        Assert.False(AMTController.SetDefaultPort("deviceadmin", "pw", "host1"));
        Directory.Delete(home, true);

        // The port probe before a storage redirection: 16994 does not answer (its listener's queue is
        // full, so the connect runs into the timeout) and 16995 answers, which gives true (16995).
        var tls = new TcpListener(IPAddress.Parse("127.0.0.5"), 16995);
        var full = new TcpListener(IPAddress.Parse("127.0.0.5"), 16994);
        tls.Start();
        full.Start(1);
        var queued = new List<TcpClient>() { new TcpClient("127.0.0.5", 16994), new TcpClient("127.0.0.5", 16994) };
        var findPort = typeof(AMTController).GetMethod("FindPort", BindingFlags.NonPublic | BindingFlags.Static);
        Assert.True(((Task<bool?>)findPort.Invoke(null, new object[] { "127.0.0.5" })).Result);
        queued.ForEach(c => c.Dispose());
        full.Stop();
        tls.Stop();
    }

    /// <summary>A helper tool that writes its arguments, one a line, beside itself and exits with exitCode.</summary>
    private static string FakeTool(string path, int exitCode)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        string argsFile = Path.Combine(Path.GetDirectoryName(path), "args.txt");
        File.WriteAllText(path, $"#!/bin/sh\nprintf '%s\\n' \"$@\" > '{argsFile}'\nexit {exitCode}\n");
        File.SetUnixFileMode(path, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        return argsFile;
    }

    private sealed class SyncProgress(Action<WindowsUpdateProgressData> report) : IProgress<WindowsUpdateProgressData>
    {
        public void Report(WindowsUpdateProgressData value) => report(value);
    }
}

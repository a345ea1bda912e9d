using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Xml.Serialization;
using Microsoft.Extensions.Logging.Abstractions;
using welreTix.netcore;
using welreTix.netcore.Controller;
using welreTix.netcore.Controller.DownloadPackageController;
using welreTix.netcore.Controller.RustDeskController;
using welreTix.netcore.Data;
using welreTix.netcore.DeviceInfo;
using welreTix.netcore.DeviceInfo.HardwareLibrary.Linux.Readers;
using welreTix.netcore.DeviceInfo.HardwareLibrary.Windows;
using welreTix.netcore.Enum;
using welreTix.netcore.SocketInstance;
using welreTix.netcore.WebAPI;
using welreTix.Tests;

/// <summary>
/// Package downloads: the backend stand-in names the package, a local HTTP server serves it, and
/// 013's download controller puts it into the package's folder under PATH_AGENT_DEPLOYMENTS.
/// User sessions: logins and logouts from the Linux auth log sent to the stand-in, and the touch data
/// the session helper (010) writes under PATH_AGENT_DEPLOYMENTS.
/// </summary>
[Collection("backend")]
public class ControllerTests : IDisposable
{
    private readonly BackendFixture _backend;
    private readonly string _root = Directory.CreateTempSubdirectory("welretix-deployments-").FullName;
    private readonly HttpListener _packages = new();
    private readonly int _port = FreePort();
    private byte[] _zip;

    public ControllerTests(BackendFixture backend)
    {
        _backend = backend;
        GlobalData.CurrentEnviroment = EnviromentState.Test;
        GlobalData.DeviceId = Guid.NewGuid();
        GlobalData.CurrentOS = OSType.Linux;
        GlobalData.DeviceArchitecture = ArchitectureEnum.X64;
        GlobalData.PATH_AGENT_DEPLOYMENTS = _root;
        GlobalData.PATH_AGENT_LOCALCACHE = Path.Combine(_root, "LocalDeviceCache.json");
        HardwareRestClient.CurrentToken = null;
        GlobalData.hardwareRestClient = new HardwareRestClient(NullLogger<object>.Instance);
        GlobalData.Connection = new ConnectionsMediator(NullLogger<ConnectionsMediator>.Instance, CancellationToken.None, 0);
        GlobalData.CurrentLocalCache = new LocalCacheController();
        GlobalData.CurrentLocalCache.InitLocalCache();

        _packages.Prefixes.Add($"http://127.0.0.1:{_port}/pkg/");
        _packages.Start();
        _ = Task.Run(async () =>
        {
            while (_packages.IsListening)
            {
                HttpListenerContext context;
                try { context = await _packages.GetContextAsync(); } catch { return; }
                await context.Response.OutputStream.WriteAsync(_zip);
                context.Response.Close();
            }
        });
    }

    public void Dispose()
    {
        _packages.Close();
        Directory.Delete(_root, true);
    }

    private static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    private void ServePackage(string content, string validationHash = null)
    {
        using var buffer = new MemoryStream();
        using (var archive = new ZipArchive(buffer, ZipArchiveMode.Create, true))
        using (var writer = new StreamWriter(archive.CreateEntry("gateway.txt").Open()))
        {
            writer.Write(content);
        }
        _zip = buffer.ToArray();
        _backend.Hand("api/device/GetAgentProduktVersion", new
        {
            AgentDownloadPath = $"http://127.0.0.1:{_port}/pkg",
            AgentMsiName = "gateway.zip",
            ValidationHash = validationHash ?? Convert.ToHexString(SHA256.HashData(_zip)),
            PackageType = (int)AgentPackageType.zalriZaGatewayFiles
        });
    }

    [Fact]
    public async Task DownloadPackage_PutsTheServedPackageIntoItsFolder_AndKnowsItUpToDateAfterwards()
    {
        var controller = new DownloadPackageController_Linux(new HttpClient(), NullLogger<DownloadPackageController_Linux>.Instance);
        ServePackage("gateway files v1");

        Assert.True(await controller.VerifyAndDownloadPackage(true, AgentPackageType.zalriZaGatewayFiles));
        Assert.Equal("gateway files v1", File.ReadAllText(Path.Combine(_root, "gateway", "gateway.txt")));

        Assert.False(await controller.VerifyAndDownloadPackage(true, AgentPackageType.zalriZaGatewayFiles));
    }

    [Fact]
    public async Task DownloadPackage_WithAWrongHash_InstallsNothing()
    {
        var controller = new DownloadPackageController_Linux(new HttpClient(), NullLogger<DownloadPackageController_Linux>.Instance);
        ServePackage("tampered", validationHash: new string('a', 64));

        await Assert.ThrowsAsync<InvalidOperationException>(() => controller.VerifyAndDownloadPackage(true, AgentPackageType.zalriZaGatewayFiles));
        Assert.False(File.Exists(Path.Combine(_root, "gateway", "gateway.txt")));
    }

    /// <summary>
    /// A RustDesk update whose download does not match its hash keeps the installed RustDesk files.
    /// </summary>
    [Fact]
    public async Task RustDesk_AnUpdateWithAWrongHash_KeepsTheInstalledFiles()
    {
        var controller = new RustDeskController_Windows(new HttpClient(), NullLogger<RustDeskController_Windows>.Instance);
        ServePackage("rustdesk v1");
        Assert.True(await controller.VerifyAndDownloadRuskDesk());
        ServePackage("rustdesk v2", validationHash: new string('a', 64));

        await Assert.ThrowsAsync<InvalidOperationException>(() => controller.VerifyAndDownloadRuskDesk());
        Assert.Equal("rustdesk v1", File.ReadAllText(Path.Combine(_root, "rustdesk", "gateway.txt")));
    }

    /// <summary>
    /// Enabling an optional feature that fails (an unknown name; off Windows there is no such command)
    /// is reported as failed.
    /// </summary>
    [Fact]
    public void OptionalFeature_AFailedEnable_IsReportedAsFailed()
    {
        var features = new WindowsOptionalFeaturesController(NullLogger<object>.Instance);

        Assert.False(features.PowershellActivateFeature("NoSuchFeature"));
    }

    /// <summary>
    /// A device check that fails (a malformed id in the assignment file) leaves the next check free to run.
    /// </summary>
    [Fact]
    public async Task DeviceCheck_RunsAgainAfterAFailedOne()
    {
        GlobalData.logger = NullLogger<object>.Instance;
        GlobalData.CurrentDeviceData = new DeviceDto();
        var core = new DeviceInfo_Core(NullLogger<DeviceInfo_Core>.Instance, new DeviceInfo_Linux(NullLogger<DeviceInfo_Linux>.Instance), null, null, null, null);
        File.WriteAllText(Path.Combine(_root, "SC_Assignments_NoReg.json"), "{\"Customer\":\"customer-1\"}");

        await Assert.ThrowsAsync<FormatException>(() => core.CheckDevice());
        await Assert.ThrowsAsync<FormatException>(() => core.CheckDevice());
    }

    /// <summary>
    /// The auth reader of DeviceInfo_Linux as its log readers are set up; /var/log/auth.log is the machine's, so the
    /// lines go straight to the reader's stamp and line handling, on a two-digit and a one-digit day. Another user
    /// who logs in while the closed session waits for its removal line is logged in too.
    /// </summary>
    [Theory]
    [InlineData("13")]
    [InlineData(" 3")]
    public void AuthLog_ALoginAndThenItsLogout_SendTheStatesLoggedAndThenInactive(string day)
    {
        const string route = "api/device/SetPowerStateByDeviceId";
        GlobalData.logger = NullLogger<object>.Instance;
        GlobalData.StopPowerEvents = false;
        var device = new DeviceInfo_Linux(NullLogger<DeviceInfo_Linux>.Instance);
        typeof(DeviceInfo_Linux).GetMethod("InitHearers", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(device, null);
        var auth = (Auth)typeof(DeviceInfo_Linux).GetField("_auth", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(device);
        // The reader started this year (syslog stamps carry no year).
        auth.StartStamp = new DateTime(DateTime.Now.Year, 1, 1);
        var getDate = typeof(Auth).GetMethod("GetDate", BindingFlags.NonPublic | BindingFlags.Instance);
        var transform = typeof(Auth).GetMethod("Transform", BindingFlags.NonPublic | BindingFlags.Instance);
        // As Search reads each line: by its stamp, skipped when the stamp is not read.
        void Read(string line)
        {
            if (getDate.Invoke(auth, new object[] { line }) is DateTime stamp)
                transform.Invoke(auth, new object[] { line, stamp });
        }
        var mark = _backend.Mark();

        Read($"Dec {day} 10:00:00 host sshd[10]: Server listening on 0.0.0.0 port 22.");
        Read($"Dec {day} 10:00:01 host systemd-logind[20]: New session 7 of user bob.");
        var login = Assert.Single(_backend.WaitReceived(route, mark));
        Read($"Dec {day} 10:00:05 host sshd[30]: pam_unix(sshd:session): session closed for user bob");
        Read($"Dec {day} 10:00:05 host systemd-logind[20]: New session 8 of user alice.");
        var other = Assert.Single(_backend.WaitReceived(route, login.Seq));
        Read($"Dec {day} 10:00:05 host systemd-logind[20]: Removed session 7.");
        var logout = Assert.Single(_backend.WaitReceived(route, other.Seq));

        Assert.Contains("\"State\":5", login.Body);
        Assert.Contains("\"State\":5", other.Body);
        Assert.Contains("alice", other.Body);
        Assert.Contains("\"State\":6", logout.Body);
    }

    /// <summary>
    /// A shutdown later than the Off saved at an earlier pass (under the device's earlier id) is sent as a new Off,
    /// under the device's id, as the reader's pass sends what it read.
    /// </summary>
    [Fact]
    public async Task AuthLog_AShutdownLaterThanTheSavedOff_IsSentAsANewOff()
    {
        GlobalData.logger = NullLogger<object>.Instance;
        GlobalData.PATH_AGENT_POWEREVENTS = Path.Combine(_root, "PowerEvents.xml");
        GlobalData.PATH_AGENT_POWERSTATES = Path.Combine(_root, "PowerStates.xml");
        var earlier = new DateTime(DateTime.Now.Year, 1, 1);
        using (var writer = new StreamWriter(GlobalData.PATH_AGENT_POWEREVENTS))
            new XmlSerializer(typeof(List<DeviceDtoWithPowerState>)).Serialize(writer, new List<DeviceDtoWithPowerState>() { new DeviceDtoWithPowerState() { DeviceDto = Guid.NewGuid(), State = (int)PowerStateEnum.Off, TimeStamp = new DateTimeOffset(earlier).ToUnixTimeSeconds() } });
        var auth = new Auth() { StartStamp = earlier };
        const string line = "Dec 13 10:00:10 host systemd-logind[20]: System is powering down.";
        var stamp = (DateTime)typeof(Auth).GetMethod("GetDate", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(auth, new object[] { line });
        typeof(Auth).GetMethod("Transform", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(auth, new object[] { line, stamp });
        var mark = _backend.Mark();

        await (Task)typeof(Auth).GetMethod("SendStates", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(auth, new object[] { typeof(Auth).GetField("_pstates", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(auth) });

        var off = Assert.Single(_backend.WaitReceived("api/device/SetPowerStateByDeviceId", mark));
        Assert.Contains("\"State\":0", off.Body);
        Assert.Contains(GlobalData.DeviceId.ToString(), off.Body);
    }

    [Fact]
    public void TouchData_OfTheSessionHelper_GoesIntoTheComputerSystemOfTheHardwareReport()
    {
        GlobalData.CurrentTouchData = null;
        new UserSessionDataController(NullLogger.Instance).Init();

        using (var writer = new StreamWriter(Path.Combine(_root, "touchData.xml")))
            new XmlSerializer(typeof(TouchData)).Serialize(writer, new TouchData() { AvailableTouchPoints = 10, AvailableInputDevices = new List<InputDevice>() { new InputDevice() } });
        var until = DateTime.UtcNow.AddSeconds(30);
        while (GlobalData.CurrentTouchData == null && DateTime.UtcNow < until)
            Thread.Sleep(100);

        var system = ComputerSystemHelper.GetComputerSystem();

        Assert.Equal(10, system.AvailableTouchpoints);
        Assert.Single(system.AvailableInputDevices);
    }

    /// <summary>
    /// A watch entry whose folder is missing leaves the other entries watched.
    /// </summary>
    [Fact]
    public void FileWatcher_AMissingFolder_StillWatchesTheOtherFolders()
    {
        GlobalData.logger = NullLogger<object>.Instance;
        GlobalData.ActualFileWatchData = new List<FileWatchDto>
        {
            new FileWatchDto { FileFolderPath = Path.Combine(_root, "missing"), FileName = "a.log" },
            new FileWatchDto { FileFolderPath = _root, FileName = "b.log" }
        };

        FileWatcherController.InitFileWatcher();

        var watcher = Assert.Single(FileWatcherController.FileSystemWatchers);
        Assert.Equal(_root, watcher.Path);
        watcher.Dispose();
        FileWatcherController.FileSystemWatchers.Clear();
        GlobalData.ActualFileWatchData = new();
    }
}

using System.Reflection;
using System.Xml.Serialization;
using Microsoft.Extensions.Logging.Abstractions;
using welreTix.netcore;
using welreTix.netcore.Controller;
using welreTix.netcore.Data;
using welreTix.netcore.DeviceInfo;
using welreTix.netcore.DeviceInfo.HardwareLibrary.Linux.Readers;
using welreTix.netcore.DeviceInfo.HardwareLibrary.Windows;
using welreTix.netcore.Enum;
using welreTix.netcore.SocketInstance;
using welreTix.netcore.WebAPI;
using welreTix.Tests;

/// <summary>
/// The user sessions as the agent learns them: logins and logouts from the Linux auth log (read by DeviceInfo_Linux's
/// auth reader, sent to the backend stand-in), and the touch data the session helper (010) writes into
/// PATH_AGENT_DEPLOYMENTS.
/// </summary>
[Collection("backend")]
public class UserSessionTests
{
    private const string PowerStateRoute = "api/device/SetPowerStateByDeviceId";
    private readonly BackendFixture _backend;

    public UserSessionTests(BackendFixture backend)
    {
        _backend = backend;
        GlobalData.CurrentEnviroment = EnviromentState.Test;
        GlobalData.DeviceId = Guid.NewGuid();
        GlobalData.logger = NullLogger<object>.Instance;
        GlobalData.StopPowerEvents = false;
        HardwareRestClient.CurrentToken = null;
        GlobalData.hardwareRestClient = new HardwareRestClient(NullLogger<object>.Instance);
        GlobalData.Connection = new ConnectionsMediator(NullLogger<ConnectionsMediator>.Instance, CancellationToken.None, 0);
    }

    /// <summary>
    /// The auth reader of DeviceInfo_Linux as its log readers are set up; /var/log/auth.log is the machine's, so the
    /// lines go straight to the reader's line handling.
    /// </summary>
    [Fact]
    public void AuthLog_ALoginAndThenItsLogout_SendTheStatesLoggedAndThenInactive()
    {
        var device = new DeviceInfo_Linux(NullLogger<DeviceInfo_Linux>.Instance);
        typeof(DeviceInfo_Linux).GetMethod("InitHearers", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(device, null);
        var auth = (Auth)typeof(DeviceInfo_Linux).GetField("_auth", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(device);
        var transform = typeof(Auth).GetMethod("Transform", BindingFlags.NonPublic | BindingFlags.Instance);
        void Read(string line) => transform.Invoke(auth, new object[] { line, DateTime.Now });
        var mark = _backend.Mark();

        Read("Dec 13 10:00:00 host sshd[10]: Server listening on 0.0.0.0 port 22.");
        Read("Dec 13 10:00:01 host systemd-logind[20]: New session 7 of user bob.");
        var login = Assert.Single(_backend.WaitReceived(PowerStateRoute, mark));
        Read("Dec 13 10:00:05 host sshd[30]: pam_unix(sshd:session): session closed for user bob");
        Read("Dec 13 10:00:05 host systemd-logind[20]: Removed session 7.");
        var logout = Assert.Single(_backend.WaitReceived(PowerStateRoute, login.Seq));

        Assert.Contains("\"State\":5", login.Body);
        Assert.Contains("\"State\":6", logout.Body);
    }

    [Fact]
    public void TouchData_OfTheSessionHelper_GoesIntoTheComputerSystemOfTheHardwareReport()
    {
        GlobalData.PATH_AGENT_DEPLOYMENTS = Directory.CreateTempSubdirectory("welretix-session-").FullName;
        GlobalData.CurrentTouchData = null;
        new UserSessionDataController(NullLogger.Instance).Init();

        using (var writer = new StreamWriter(Path.Combine(GlobalData.PATH_AGENT_DEPLOYMENTS, "touchData.xml")))
            new XmlSerializer(typeof(TouchData)).Serialize(writer, new TouchData() { AvailableTouchPoints = 10, AvailableInputDevices = new List<InputDevice>() { new InputDevice() } });
        var until = DateTime.UtcNow.AddSeconds(30);
        while (GlobalData.CurrentTouchData == null && DateTime.UtcNow < until)
            Thread.Sleep(100);

        var system = ComputerSystemHelper.GetComputerSystem();

        Assert.Equal(10, system.AvailableTouchpoints);
        Assert.Single(system.AvailableInputDevices);
    }
}

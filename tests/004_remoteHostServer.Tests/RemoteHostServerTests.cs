using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Extensions.Logging.Abstractions;
using Newtonsoft.Json.Linq;
using welreTix.netcore;
using welreTix.netcore.Data.RemoteObjects.RemoteEnums;
using welreTix.netcore.Enum;
using welreTix.netcore.Events;
using welreTix.netcore.Instance;
using welreTix.netcore.SocketInstance;
using welreTix.netcore.WebAPI;

namespace welreTix.Tests.RemoteHostServer;

/// <summary>
/// 004 is started as 013 starts it, under Mono (and Xvfb where it opens its form), against the
/// backend stand-in (013's base address http://localhost:23462/, or -url 5). The test plays the RDP host the stand-in
/// control reaches (127.0.0.2:3389) and the agent's listener on 127.0.0.1:10001.
/// </summary>
[Collection("backend")]
public class RemoteHostServerTests(BackendFixture backend)
{
    static readonly string Exe = Path.Combine(AppContext.BaseDirectory, "remoteHostServer", "welreTix.remoteHostServer.exe");
    const string PasswordRoute = "api/Remote/Password";

    [Fact]
    public async Task Session_LogsOnWithServedUser_ExitsWith2WhenConnectionBreaks()
    {
        using IDisposable agentPort = AgentPortLock.Take();
        var (agent, rdpHost) = await ServeUser();
        long mark = backend.Mark();
        try
        {
            Guid ticketId = Guid.NewGuid(), userId = Guid.NewGuid();
            using Process process = Start(true, "-ticketId", ticketId.ToString(), "-session", "Background", "-url", "5", "-userId", userId.ToString(), "-token", "tok004");
            try
            {
                Task<TcpClient> accept = rdpHost.AcceptTcpClientAsync();
                await Task.WhenAny(accept, process.WaitForExitAsync()).WaitAsync(TimeSpan.FromSeconds(60));
                if (process.HasExited)
                {
                    Assert.Fail($"ended with {process.ExitCode} before connecting: {process.StandardOutput.ReadToEnd()}");
                }
                using TcpClient rdp = await accept;
                await LetIn(rdp, agent);

                // The connection breaks: the control reports fatal error 7, which goes to the
                // agent as a logout and ends the process with 2 ("user disconnected" for 013).
                rdp.Client.Close(0);
                Assert.Equal("{\"TcpEnum\":240,\"Data\":\"false 7\"}", await Report(agent));
                Assert.True(process.WaitForExit(30000));
                Assert.Equal(2, process.ExitCode);
            }
            finally
            {
                process.Kill(true);
            }
            BackendRequest request = Assert.Single(backend.Received(PasswordRoute, mark));
            Assert.Equal("GET", request.Method);
            Assert.Equal($"?taskId={ticketId}&userId={userId}&sessions=Background", request.Query);
        }
        finally
        {
            agent.Stop();
            rdpHost.Stop();
        }
    }

    [Fact]
    public async Task StartedBy013_LogsOnWithServedUser_AndTheEndEventEndsIt()
    {
        using IDisposable agentPort = AgentPortLock.Take();
        var (agent, rdpHost) = await ServeUser();
        long mark = backend.Mark();
        // The agent's 013 against the backend stand-in; it starts 004 by this path, here under Xvfb and Mono.
        GlobalData.CurrentEnviroment = EnviromentState.Test;
        GlobalData.logger = NullLogger<object>.Instance;
        GlobalData.PATH_AGENT_LASTLOOKUP = Path.Combine(Path.GetTempPath(), "welreTix.lastlookup." + Guid.NewGuid().ToString("N"));
        GlobalData.hardwareRestClient = new HardwareRestClient(NullLogger<object>.Instance);
        GlobalData.remoteRestClient = new RemoteRestClient(NullLogger<object>.Instance);
        GlobalData.welretixRestClient = new welretixRestClient(NullLogger<object>.Instance);
        GlobalData.Connection = new ConnectionsMediator(NullLogger<ConnectionsMediator>.Instance, CancellationToken.None, 0);
        GlobalData.PATH_AGENT_AXHost = Path.Combine(Path.GetTempPath(), "welreTix.remoteHostServer." + Guid.NewGuid().ToString("N"));
        File.WriteAllText(GlobalData.PATH_AGENT_AXHost, $"#!/bin/sh\nexec xvfb-run -a mono '{Exe}' \"$@\"\n");
        File.SetUnixFileMode(GlobalData.PATH_AGENT_AXHost, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        try
        {
            Guid ticketId = Guid.NewGuid(), userId = Guid.NewGuid();
            var test = new RemoteController().MakeTest(Guid.NewGuid(), ticketId, userId, SessionsEnum.Background);
            using TcpClient rdp = await rdpHost.AcceptTcpClientAsync().WaitAsync(TimeSpan.FromSeconds(60));
            await LetIn(rdp, agent);

            long ended = backend.Mark();
            backend.Hand("api/TaskEvent/getLastDeviceEventList", new[] { new { TaskEventId = Guid.NewGuid(), RefTaskId = ticketId, TaskEventSubType = (int)DeviceTaskEventSubType.BackgroundSessionEndConcluded, Creationdate = DateTimeOffset.Now } }, once: true);
            await new DeviceTaskEvents_Core(NullLogger<DeviceTaskEvents_Core>.Instance).CheckForDeviceEvents();

            Assert.False((await test.WaitAsync(TimeSpan.FromSeconds(60))).Key);
            BackendRequest finished = Assert.Single(backend.Received("api/TaskEvent/addDeviceEvent", ended));
            Assert.Equal((int)DeviceTaskEventSubType.BackgroundSessionFinished, JObject.Parse(finished.Body)["TaskEventSubType"].Value<int>());
            BackendRequest request = Assert.Single(backend.Received(PasswordRoute, mark));
            Assert.Equal($"?taskId={ticketId}&userId={userId}&sessions=Background", request.Query);
        }
        finally
        {
            agent.Stop();
            rdpHost.Stop();
            File.Delete(GlobalData.PATH_AGENT_AXHost);
            File.Delete(GlobalData.PATH_AGENT_LASTLOOKUP);
        }
    }

    [Fact]
    public void NoAccountFromBackend_ExitsWithMinus1()
    {
        backend.Hand(PasswordRoute, new { }, status: 404, once: true);
        long mark = backend.Mark();
        using Process process = Start(false, "-ticketId", Guid.NewGuid().ToString(), "-session", "ForeGround", "-url", "5", "-userId", Guid.NewGuid().ToString(), "-token", "tok004");
        Assert.True(process.WaitForExit(60000));
        Assert.Equal(255, process.ExitCode);
        Assert.Single(backend.Received(PasswordRoute, mark));
    }

    [Fact]
    public void MissingToken_PrintsArgumentsAndAsksNothing()
    {
        long mark = backend.Mark();
        string ticketId = Guid.NewGuid().ToString(), userId = Guid.NewGuid().ToString();
        using Process process = Start(false, "-ticketId", ticketId, "-session", "Background", "-url", "5", "-userId", userId);
        Assert.True(process.WaitForExit(60000));
        Assert.Equal(0, process.ExitCode);
        Assert.Equal($"-ticketId,{ticketId},-session,Background,-url,5,-userId,{userId}", process.StandardOutput.ReadToEnd().Trim());
        Assert.Empty(backend.Received(PasswordRoute, mark));
    }

    /// <summary>
    /// Hands the backend stand-in the user 004 logs on with; listens as the agent and as the RDP
    /// host.
    /// </summary>
    async Task<(TcpListener, TcpListener)> ServeUser()
    {
        using RSA key = AgentDeviceKey();
        string encrypted = Convert.ToBase64String(key.Encrypt(Encoding.UTF8.GetBytes("Pa55-word"), RSAEncryptionPadding.Pkcs1));
        backend.Hand(PasswordRoute, new { UserNAme = "tester", UserDomain = "lab", UserPassword = encrypted }, once: true);
        return (await Listen(IPAddress.Loopback, 10001), await Listen(IPAddress.Parse("127.0.0.2"), 3389));
    }

    /// <summary>
    /// As the RDP host: 004 logs on with the served user, is let in and reports it to the agent.
    /// </summary>
    static async Task LetIn(TcpClient rdp, TcpListener agent)
    {
        var reader = new StreamReader(rdp.GetStream());
        Assert.Equal(@"lab\tester", await reader.ReadLineAsync());
        Assert.Equal("Pa55-word", await reader.ReadLineAsync());
        await rdp.GetStream().WriteAsync("OK\n"u8.ToArray());
        Assert.Equal("{\"TcpEnum\":240,\"Data\":\"true tester\"}", await Report(agent));
    }

    /// <summary>
    /// Under Mono, standard input is closed as under the agent's service, so Main's ReadLine
    /// returns at once and only the form's thread keeps the process.
    /// </summary>
    static Process Start(bool display, params string[] args)
    {
        var start = new ProcessStartInfo(display ? "xvfb-run" : "mono") { RedirectStandardOutput = true, RedirectStandardInput = true, UseShellExecute = false };
        if (display)
        {
            start.ArgumentList.Add("-a");
            start.ArgumentList.Add("mono");
        }
        start.ArgumentList.Add(Exe);
        foreach (string arg in args)
        {
            start.ArgumentList.Add(arg);
        }
        Process process = Process.Start(start);
        process.StandardInput.Close();
        return process;
    }

    /// <summary>
    /// Other test runs may hold or send to the agent's port meanwhile: wait for it, and skip
    /// messages that are not 004's login reports (TcpEnum 240).
    /// </summary>
    static async Task<TcpListener> Listen(IPAddress address, int port)
    {
        for (int attempt = 0; ; attempt++)
        {
            var listener = new TcpListener(address, port);
            try
            {
                listener.Start();
                return listener;
            }
            catch (SocketException e) when (e.SocketErrorCode == SocketError.AddressAlreadyInUse && attempt < 60)
            {
                await Task.Delay(1000);
            }
        }
    }

    static async Task<string> Report(TcpListener agent)
    {
        while (true)
        {
            using TcpClient client = await agent.AcceptTcpClientAsync().WaitAsync(TimeSpan.FromSeconds(30));
            string message = await new StreamReader(client.GetStream()).ReadToEndAsync();
            if (message.Contains("\"TcpEnum\":240"))
            {
                return message;
            }
        }
    }

    /// <summary>
    /// The device key "AgentDeviceKey" in Mono's machine key store, where 004 decrypts with it.
    /// The agent makes it at registration; where this machine has none yet, it is made here in
    /// the store's own file form.
    /// </summary>
    static RSA AgentDeviceKey()
    {
        string container = new Guid(MD5.HashData(Encoding.UTF8.GetBytes("AgentDeviceKey"))).ToString();
        string file = Path.Combine("/usr/share/.mono/keypairs", $"[1][{container}][-1].xml");
        RSA rsa = RSA.Create(1024);
        if (File.Exists(file))
        {
            string xml = File.ReadAllText(file);
            int start = xml.IndexOf("<RSAKeyValue>");
            rsa.FromXmlString(xml.Substring(start, xml.IndexOf("</RSAKeyValue>") - start + "</RSAKeyValue>".Length));
        }
        else
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, $"<KeyPair>\n\t<Properties>\n\t\t<Provider Type=\"1\" />\n\t\t<Container Name=\"{container}\" />\n\t</Properties>\n\t<KeyValue>\n\t\t{rsa.ToXmlString(true)}\n\t</KeyValue>\n</KeyPair>\n");
        }
        return rsa;
    }
}

using System.Reflection;
using Newtonsoft.Json;
using RestSharp;
using welreTix.diagnostics;
using welreTix.diagnostics.Data;
using welreTix.diagnostics.WebAPIs;

namespace welreTix.Tests.Diagnostics;

[Collection("backend")]
public class DiagnosticsReportTests
{
    const string DiagnosticsRoute = "Diagnostics/SendDeviceDiagnosticsReport";
    const string AgentRoute = "api/Report/SendDeviceDiagnosticsReport";

    readonly BackendFixture _backend;

    public DiagnosticsReportTests(BackendFixture backend)
    {
        _backend = backend;
        // The clients' base addresses are the backend's hosts: here they point at the stand-in.
        foreach (object client in new object[] { DiagnosticsRestClient.Instance, HardwareRestClient.Instance, welretixRestClient.Instance })
        {
            client.GetType().GetField("_client", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(client, new RestClient(BackendFixture.Url));
        }
    }

    [Fact]
    public void ReportWithoutToken_GoesToTheDiagnosticsServiceWithIdsHashAndAgentLog()
    {
        GlobalData.DeviceId = Guid.NewGuid();
        string agentLog = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "WELRETIX", "worker", "agent_log.txt");
        Directory.CreateDirectory(Path.GetDirectoryName(agentLog));
        File.WriteAllText(agentLog, "agent ERROR line");
        long mark = _backend.Mark();
        try
        {
            Assert.True(DiagnosticEvents.SendReportMail("user@example.org", "info", "the report", null, true));
        }
        finally
        {
            File.Delete(agentLog);
        }

        var dto = JsonConvert.DeserializeObject<SendDiagnosticsReportDto>(_backend.WaitReceived(DiagnosticsRoute, mark).Single().Body);
        Assert.Equal(GlobalData.DeviceId, dto.DeviceId);
        Assert.Matches("^[0-9A-F]{128}$", dto.AuthHash);
        Assert.Contains("the report", dto.MailContent);
        var attachment = Assert.Single(dto.Attachments);
        Assert.Equal(Environment.MachineName + " agent_log.txt", attachment.FileName);
        Assert.Equal("agent ERROR line", System.Text.Encoding.UTF8.GetString(attachment.Bytes));
        Assert.Empty(_backend.Received(AgentRoute, mark));
    }

    [Fact]
    public void ReportWithToken_GoesToTheAgentService_AndTokenErrorsSendItWithoutToken()
    {
        var token = new CheckTokenResult { HardwareTokenErrors = string.Empty, HardwareTokenResponse = new AuthResponse { Token = "t" } };
        long mark = _backend.Mark();
        DiagnosticEvents.SendReportMail("user@example.org", "info", "with token", token, true);

        var dto = JsonConvert.DeserializeObject<SendDiagnosticsReportDto>(_backend.WaitReceived(AgentRoute, mark).Single().Body);
        Assert.Contains("with token", dto.MailContent);
        Assert.Null(dto.AuthHash);
        Assert.Empty(_backend.Received(DiagnosticsRoute, mark));

        token.HardwareTokenErrors = "Unauthorized\n";
        mark = _backend.Mark();
        DiagnosticEvents.SendReportMail("user@example.org", "info", "token failed", token, true);
        Assert.Single(_backend.WaitReceived(DiagnosticsRoute, mark));
        Assert.Empty(_backend.Received(AgentRoute, mark));
    }

    [Fact]
    public void ServicesCheck_GetsTheWelreTixTokenForTheDevice()
    {
        var deviceId = Guid.NewGuid();
        long mark = _backend.Mark();

        CheckTokenResult result = welretixRestClient.Instance.GetAuthToken(deviceId);

        Assert.False(string.IsNullOrEmpty(result.welreTixTokenResponse.Session.Token));
        Assert.Contains("ma_Token: active Token", result.ToString());
        var challenge = JsonConvert.DeserializeObject<CheckDeviceLoginChallenge>(_backend.WaitReceived("api/auth/deviceforceAsync", mark).Single().Body);
        Assert.Equal(deviceId, challenge.DeviceID);
        Assert.Equal(welretixRestClient.Instance.GetSha512CompareString(deviceId, "welretix.netcore Agent"), challenge.DoubleCheckAuthHash);
    }
}

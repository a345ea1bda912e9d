using System.Text;
using welreTix.client.Helper.RemoteStreamHelper;
using welreTix.client.Models.RemoteModel;

namespace welreTix.client.Tests;

public class AuthHeaderTests
{
    [Fact]
    public void AuthQuestionOfAGatewayPeerIsReadBack()
    {
        var question = AuthHeader.CreateAuthQuestion(new StandartKey()
        {
            Key = "peer-key",
            CanConnectCommand = true,
            OtherIpAddress = "10.0.0.5",
            Host = "10.0.0.1",
            Url = "10.0.0.2"
        });

        var key = AuthHeader.GetAuthQuestion(question);

        Assert.Equal("peer-key", key.Key);
        Assert.True(key.CanConnectCommand);
        Assert.Equal("10.0.0.5", key.OtherIpAddress);
        // The sender's Host travels as Origin and arrives as Url, its Url as Location and Host.
        Assert.Equal("10.0.0.1", key.Url);
        Assert.Equal("10.0.0.2", key.Host);
    }

    [Fact]
    public void HeadersCarryTheirFields()
    {
        Guid deviceId = Guid.NewGuid(), taskId = Guid.NewGuid();

        string header = Encoding.UTF8.GetString(AuthHeader.Create("10.0.0.2", "10.0.0.1", "hash", deviceId, taskId, "EndSessionBegin", "gateway"));
        string ping = Encoding.UTF8.GetString(AuthHeader.CreatePing("10.0.0.2", "10.0.0.1", deviceId, taskId, "ping", "event", "message"));
        string answer = Encoding.UTF8.GetString(AuthHeader.CreateHandshakeAnswer("10.0.0.2", "10.0.0.1", deviceId, "accepted"));

        Assert.StartsWith("GET / m4aremote HTTP / 1.1\r\nHost: 10.0.0.2\r\nConnection: Upgrade\r\n", header);
        Assert.EndsWith($"\r\nSec-WebSocket-Key: {deviceId}\r\nSec-WebSocket-Key1: {taskId}\r\nSec-WebSocket-Key2: EndSessionBegin\r\nSec-WebSocket-Key3: hash\r\nOrigin: 10.0.0.1\r\nSec-WebSocket-Protocol: gateway\r\nSec-WebSocket-Location: 10.0.0.2\r\n", header);
        Assert.EndsWith($"\r\nSec-WebSocket-Key: {deviceId}\r\nSec-WebSocket-Key1: {taskId}\r\nSec-WebSocket-Key2: event\r\nSec-WebSocket-Key3: message\r\nOrigin: 10.0.0.2\r\nSec-WebSocket-Protocol: ping\r\nSec-WebSocket-Location: 10.0.0.1\r\n", ping);
        Assert.EndsWith($"\r\nSec-WebSocket-Key: {deviceId}\r\nResult: accepted\r\nOrigin: 10.0.0.2\r\nSec-WebSocket-Protocol: remote\r\nSec-WebSocket-Location: 10.0.0.1\r\n", answer);
    }
}

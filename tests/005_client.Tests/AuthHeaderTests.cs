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
}

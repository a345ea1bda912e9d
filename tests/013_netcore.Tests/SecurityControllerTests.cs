using System.Security.Cryptography;
using System.Text;
using welreTix.netcore.Controller;

public class SecurityControllerTests
{
    [Fact]
    public void CompareHash_IsSaltedSha512OfTheValuesInOrder_SkippingNulls()
    {
        var deviceId = Guid.Parse("3f2504e0-4f89-11d3-9a0c-0305e82c3301");
        string expected = Convert.ToHexString(SHA512.HashData(Encoding.UTF8.GetBytes("<HASH_SALT>" + deviceId + "BOARD" + "CPU")));

        Assert.Equal(expected, SecurityController.GetSha512CompareString(deviceId, "BOARD", null, "CPU"));
        Assert.Equal(expected, SecurityController.GetSha512CompareString((Guid?)deviceId, "BOARD", "CPU"));
        Assert.NotEqual(expected, SecurityController.GetSha512CompareString(deviceId, "CPU", "BOARD"));
    }
}

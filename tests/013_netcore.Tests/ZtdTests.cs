using System.Security.Cryptography;
using welreTix.netcore;
using ZTD.Models;
using ZTD.Services;

/// <summary>
/// Zero-touch deployment on a gateway: the PXE component's command line and the MacBoot ISO
/// staging the controller runs before it starts the component.
/// </summary>
public class ZtdTests
{
    private readonly string _root = Path.Combine(Path.GetTempPath(), "welreTix.ztd." + Guid.NewGuid().ToString("N"));

    public ZtdTests()
    {
        GlobalData.PATH_AGENT_DEPLOYMENTS_ZTD = Path.Combine(_root, "deploy");
        GlobalData.PATH_AGENT_PROVIDE_SHARE_ZTD = Path.Combine(_root, "share");
    }

    [Fact]
    public void ArgumentBuilder_ShimMode_PassesTheShimSet_AndRejectsTwoSigningSources()
    {
        var configuration = new ZTDConfiguration { LinuxArguments = new[] { "-Extra" } };
        var assets = new ZTDPreparedAssets { ShimEfiFile = "shim", MokManagerEfiFile = "mm", FallbackEfiFile = "fb", BootEfiSource = "boot", BootEfiSha256 = "AB" };

        var arguments = new ZTDArgumentBuilder().Build(configuration, assets, _root).ToList();

        Assert.Equal("-Action", arguments[0]);
        Assert.Equal("AB", arguments[arguments.IndexOf("-ShimPayloadSha256") + 1]);
        Assert.Contains("-ShimCreateSigningCertificate", arguments);
        Assert.Equal("-Extra", arguments[^1]);
        Assert.Throws<ArgumentException>(() => new ZTDArgumentBuilder().Build(
            configuration with { ShimSigningPfxFile = "a.pfx", ShimSigningCertificateThumbprint = new string('A', 40) }, assets, _root));
    }

    [Fact]
    public async Task MacBoot_StagesTheVerifiedIso_AndRefusesATamperedOne()
    {
        var assets = Path.Combine(_root, "assets");
        Directory.CreateDirectory(assets);
        var iso = Path.Combine(assets, "linux-mok-install.iso");
        File.WriteAllBytes(iso, new byte[] { 1, 2, 3 });
        File.WriteAllText(iso + ".sha256", Convert.ToHexString(SHA256.HashData(new byte[] { 1, 2, 3 })).ToLowerInvariant() + "  linux-mok-install.iso");
        var configuration = new ZTDConfiguration { Arm64ShimCreateSigningCertificate = false };
        try
        {
            await ZTDMacBootService.PrepareAsync(assets, configuration, CancellationToken.None);

            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(configuration.RootPath, "iso-store", "linux-mok-install.iso")));
            Assert.Contains("linux-mok-install", File.ReadAllText(Path.Combine(configuration.RootPath, "portable-pxe.ini")));

            File.WriteAllBytes(iso, new byte[] { 9 });
            await Assert.ThrowsAsync<InvalidDataException>(() => ZTDMacBootService.PrepareAsync(assets, configuration, CancellationToken.None));
        }
        finally
        {
            Directory.Delete(_root, true);
        }
    }
}

using System.IO.Compression;
using System.Security.Cryptography;
using Microsoft.Extensions.Logging.Abstractions;
using welreTix.netcore;
using welreTix.netcore.Controller.ProcessService.MultiInstanceProcess;
using ZTD.Models;
using ZTD.Services;

/// <summary>
/// Zero-touch deployment on a gateway: the controller starting the PXE component, its command line
/// and the MacBoot ISO staging the controller runs before it starts the component.
/// </summary>
public class ZtdTests
{
    private readonly string _root = Path.Combine(Path.GetTempPath(), "welreTix.ztd." + Guid.NewGuid().ToString("N"));

    public ZtdTests()
    {
        GlobalData.PATH_AGENT_DEPLOYMENTS_ZTD = Path.Combine(_root, "deploy");
        GlobalData.PATH_AGENT_PROVIDE_SHARE_ZTD = Path.Combine(_root, "share");
    }

    /// <summary>A PE (EFI) image header of the given machine type (0x8664 x64, 0xAA64 ARM64).</summary>
    private static void Pe(string path, ushort machine)
    {
        var image = new byte[0x100];
        image[0] = (byte)'M';
        image[1] = (byte)'Z';
        BitConverter.GetBytes(0x80).CopyTo(image, 0x3C);
        "PE\0\0"u8.ToArray().CopyTo(image, 0x80);
        BitConverter.GetBytes(machine).CopyTo(image, 0x84);
        File.WriteAllBytes(path, image);
    }

    [Fact]
    public async Task Controller_StartsTheComponent_WithTheArm64ShimFromItsArchive()
    {
        // The package: the component pp, the x64 shim set and the ARM64 shim archive with its MOK manager.
        var assets = Path.Combine(_root, "assets");
        var x64 = Directory.CreateDirectory(Path.Combine(_root, "x64")).FullName;
        var arm64 = Directory.CreateDirectory(Path.Combine(_root, "arm64-shim")).FullName;
        Directory.CreateDirectory(assets);
        foreach (var name in new[] { "shimx64.efi", "mmx64.efi", "fbx64.efi" })
            Pe(Path.Combine(x64, name), 0x8664);
        foreach (var name in new[] { "shimaa64.efi", "mmaa64.efi" })
            Pe(Path.Combine(arm64, name), 0xAA64);
        ZipFile.CreateFromDirectory(x64, Path.Combine(assets, "shim.zip"));
        ZipFile.CreateFromDirectory(arm64, Path.Combine(assets, "arm64-shim.zip"), CompressionLevel.Fastest, true);
        Pe(Path.Combine(assets, "loader.efi"), 0x8664);
        Pe(Path.Combine(assets, "loader-arm64.efi"), 0xAA64);
        var started = Path.Combine(assets, "started");
        File.WriteAllText(Path.Combine(assets, "pp"), "#!/bin/sh\necho \"$@\" > " + started + "\nexec sleep 60\n");
        File.SetUnixFileMode(Path.Combine(assets, "pp"), UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        var configuration = new ZTDConfiguration { AssetsDirectory = assets, BootEfiFile = "loader.efi", EnableArm64 = true, Arm64UseShim = true, Arm64BootEfiFile = "loader-arm64.efi", EnableMacBoot = false };
        var controller = new ZTDController(NullLogger<ZTDController>.Instance, new ZTDAssetService(), new ZTDArgumentBuilder(), new MultiInstanceProcessService(NullLogger<MultiInstanceProcessService>.Instance));
        try
        {
            var result = await controller.StartAsync(configuration);

            Assert.True(result.IsSuccess, result.Message);
            var until = DateTime.UtcNow.AddSeconds(30);
            while (!(File.Exists(started) && new FileInfo(started).Length > 0) && DateTime.UtcNow < until)
                await Task.Delay(100);
            Assert.Contains("-UseShim", File.ReadAllText(started));
        }
        finally
        {
            await controller.StopAsync();
            Directory.Delete(_root, true);
        }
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

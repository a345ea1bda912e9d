/*
 * Holds the operator's portable PXE deployment settings as an immutable record. Every property is
 * init-only, so values are fixed by an object initializer or a `with` copy and do not change
 * afterwards. Each property has a default, so a record built with no initializer already has a
 * value for every setting. Settings come in parallel x64 and ARM64 groups for shim, boot file and
 * Mac boot ISO, followed by TFTP, PXE DHCP and background-process values. Record equality compares
 * every property, but the two argument lists compare by reference.
 */
using System;
using System.IO;
using System.Collections.Generic;
using welreTix.netcore;

namespace ZTD.Models;

/// <summary>
/// Operator-supplied settings for the portable PXE deployment.
/// </summary>
public sealed record ZTDConfiguration
{
    /// <summary>
    /// Empty string, not null, marks an unset value here and in the other string settings that
    /// default to string.Empty.
    /// </summary>
    public string AssetsDirectory { get; init; } = string.Empty;
    /// <summary>
    /// Shares the default "pp" with BackgroundProcessName, but overriding one leaves the other
    /// unchanged.
    /// </summary>
    public string ExecutableName { get; init; } = "pp";
    public string RuntimeDirectory { get; init; } = "runtime";
    /// <summary>
    /// Property initializers run for each new instance, so GlobalData's folder is read every time a
    /// record is built. An init value replaces the combined path entirely.
    /// </summary>
    public string LogDirectory { get; init; }
        = Path.Combine(GlobalData.PATH_AGENT_DEPLOYMENTS_ZTD, "PXEPortable", "logs");
    public bool EnablePxeDhcp { get; init; }
    public bool PxeClientOnlyFilter { get; init; } = true;
    public bool UseShim { get; init; } = true;
    public string ShimArchiveFile { get; init; } = "shim.zip";
    public string ShimSha256File { get; init; } = "shimx64.efi.sha256";
    /// <summary>
    /// Unlike the bare shim file names around it, this default is a full path under the ZTD share
    /// folder.
    /// </summary>
    public string BootEfiFile { get; init; }
        = Path.Combine(GlobalData.PATH_AGENT_PROVIDE_SHARE_ZTD, "welretix-loader.efi");
    public string BootEfiUrl { get; init; } = string.Empty;
    public string ShimPayloadSha256 { get; init; } = string.Empty;
    public string ShimEfiFile { get; init; } = "shimx64.efi";
    public string ShimMokManagerEfiFile { get; init; } = string.Empty;
    public string ShimFallbackEfiFile { get; init; } = string.Empty;
    public string ShimBootFileName { get; init; } = "shimx64.efi";
    public string ShimSecondStageFileName { get; init; } = "grubx64.efi";
    public string ShimSigningPfxFile { get; init; } = string.Empty;
    /// <summary>
    /// Like the other settings, this is a plain init-only string property and is included in the
    /// record's equality and ToString output.
    /// </summary>
    public string ShimSigningPfxPassword { get; init; } = string.Empty;
    public string ShimSigningPfxPasswordEnv { get; init; } = string.Empty;
    public string ShimSigningCertificateThumbprint { get; init; } = string.Empty;
    public bool ShimCreateSigningCertificate { get; init; } = true;
    public string ShimCertificateOutputFile { get; init; }
        = Path.Combine(GlobalData.PATH_AGENT_PROVIDE_SHARE_ZTD, "mok.cer");
    public string ShimSignToolPath { get; init; }
        = Path.Combine(GlobalData.PATH_AGENT_DEPLOYMENTS_ZTD, "signtool", "x64", "signtool.exe");
    public bool EnableArm64 { get; init; }
    public string Arm64ShimArchiveFile { get; init; } = "arm64-shim.zip";
    public string Arm64BootEfiFile { get; init; } = string.Empty;
    public string Arm64BootEfiUrl { get; init; } = string.Empty;
    /// <summary>
    /// ARM64 client paths default to an arm64/ subfolder with forward slashes, while the x64 boot
    /// names default to bare file names.
    /// </summary>
    public string Arm64BootFileName { get; init; } = "arm64/bootaa64.efi";
    /// <summary>ARM64 Secure Boot: stage and serve the ARM64 shim.</summary>
    public bool Arm64UseShim { get; init; }
    public string Arm64ShimEfiFile { get; init; } = string.Empty;
    public string Arm64ShimEfiUrl { get; init; } = string.Empty;
    public string Arm64ShimMokManagerEfiFile { get; init; } = string.Empty;
    public string Arm64ShimFallbackEfiFile { get; init; } = string.Empty;
    /// <summary>Served client path for ARM64 shim (default <c>arm64/shimaa64.efi</c>).</summary>
    public string Arm64ShimBootFileName { get; init; } = "arm64/shimaa64.efi";
    /// <summary>Served client path for ARM64 GRUB second stage (default <c>arm64/grubaa64.efi</c>).</summary>
    public string Arm64ShimSecondStageFileName { get; init; } = "arm64/grubaa64.efi";
    public string Arm64ShimPayloadSha256 { get; init; } = string.Empty;
    public bool Arm64ShimCreateSigningCertificate { get; init; } = true;
    public string Arm64ShimSigningPfxFile { get; init; } = string.Empty;
    public string Arm64ShimSigningPfxPassword { get; init; } = string.Empty;
    public string Arm64ShimSigningPfxPasswordEnv { get; init; } = string.Empty;
    public string Arm64ShimSigningCertificateThumbprint { get; init; } = string.Empty;
    public string Arm64ShimCertificateOutputFile { get; init; }
        = Path.Combine(GlobalData.PATH_AGENT_PROVIDE_SHARE_ZTD, "mok-arm64.cer");
    public string Arm64ShimSignToolPath { get; init; } = string.Empty;
    public string RootPath { get; init; }
        = Path.Combine(GlobalData.PATH_AGENT_DEPLOYMENTS_ZTD, "PXEPortable");
    public string? ConfigFile { get; init; }
    public string ListenAddress { get; init; } = "0.0.0.0";
    public string BootFileName { get; init; } = "bootx64.efi";
    /// <summary>
    /// Size in bytes. The 16384 default is 32 times TFTP's standard 512-byte block.
    /// </summary>
    public int TftpBlockSize { get; init; } = 16384;
    public bool TftpNoOptions { get; init; }
    public bool TftpOnly { get; init; }
    public bool SkipFirewall { get; init; }
    public bool VerbosePackets { get; init; }
    public bool DebugLog { get; init; }
    /// <summary>
    /// Null, rather than empty, is the unset value for these DHCP strings, unlike the string.Empty
    /// defaults elsewhere.
    /// </summary>
    public string? PXEDHCPServerAddress { get; init; }
    /// <summary>
    /// Has no initializer, so it defaults to 0.
    /// </summary>
    public int PXEDHCPPrefixLength { get; init; }
    public string? PXEDHCPPoolStart { get; init; }
    public string? PXEDHCPPoolEnd { get; init; }
    public string? PXEDHCPDns { get; init; }
    public string? PXEDHCPRouter { get; init; }
    public int PXEDHCPAutoPoolSize { get; init; } = 10;
    public bool PXEDHCPUseAdapterSettings { get; init; }

    public bool EnableMacBoot { get; init; } = true;
    public string MacBootIsoFileName { get; init; } = "linux-mok-install.iso";
    public string MacBootIsoSha256FileName { get; init; } = "linux-mok-install.iso.sha256";
    public string MacBootUnknownTarget { get; init; } = "linux-mok-install";

    public string Arm64MacBootIsoFileName { get; init; } = "linux-mok-install-arm64.iso";
    public string Arm64MacBootIsoSha256FileName { get; init; } = "linux-mok-install-arm64.iso.sha256";
    public string MacBootUnknownTargetArm64 { get; init; } = "linux-mok-install-arm64";
    public string Arm64LinuxGrubNetFileName { get; init; } = "grubnetaa64.efi.signed";
    public string PortablePxeIniFileName { get; init; } = "portable-pxe.ini";
    /// <summary>
    /// Given as whole seconds in an int, unlike the TimeSpan timeouts below. The default of 120
    /// equals two minutes.
    /// </summary>
    public int PortablePxeIniWaitSeconds { get; init; } = 120;

    public string BackgroundProcessName { get; init; } = "pp";
    public TimeSpan BackgroundStartupTimeout { get; init; } = TimeSpan.FromMinutes(3);
    /// <summary>
    /// Array.Empty gives a shared zero-length array, so an unset argument list is empty rather than
    /// null.
    /// </summary>
    public IReadOnlyList<string> WindowsArguments { get; init; } = Array.Empty<string>();
    public IReadOnlyList<string> LinuxArguments { get; init; } = Array.Empty<string>();
    public bool UseOriginalArgumentsOnLinux { get; init; } = true;
    public TimeSpan MonitorInterval { get; init; } = TimeSpan.FromSeconds(5);
    public TimeSpan RestartDelay { get; init; } = TimeSpan.FromSeconds(3);
    /// <summary>
    /// Together with the values around it, the defaults are a 3-second RestartDelay, 5 restarts, a
    /// 5-minute RestartWindow and a 2-minute RestartCooldown. These are stored values only; nothing
    /// in this record enforces them.
    /// </summary>
    public int MaximumRestarts { get; init; } = 5;
    public TimeSpan RestartWindow { get; init; } = TimeSpan.FromMinutes(5);
    public TimeSpan RestartCooldown { get; init; } = TimeSpan.FromMinutes(2);
}

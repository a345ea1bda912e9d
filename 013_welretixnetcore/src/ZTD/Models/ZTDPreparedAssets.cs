/*
 * Immutable record of the prepared SHIM, MOK manager and fallback EFI files, plus the boot EFI
 * source and its SHA-256.
 */
namespace ZTD.Models;

public sealed record ZTDPreparedAssets
{
    public string ShimEfiFile { get; init; }

    public string MokManagerEfiFile { get; init; }

    public string FallbackEfiFile { get; init; }

    public string BootEfiSource { get; init; }

    public string BootEfiSha256 { get; init; }
}

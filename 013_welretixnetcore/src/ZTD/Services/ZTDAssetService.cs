using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using ZTD.Models;

namespace ZTD.Services;

/// <summary>
/// Prepares the x64 Secure Boot assets for shim mode: the signed shim set from the shim archive
/// and the boot EFI (file or URL) with its SHA-256 payload hash.
/// </summary>
public sealed class ZTDAssetService
{
    private static readonly Regex ChecksumPattern = new(@"(?i)(?<![0-9a-f])[0-9a-f]{64}(?![0-9a-f])", RegexOptions.Compiled);

    public async Task<ZTDPreparedAssets> PrepareAsync(
        ZTDConfiguration configuration,
        string assetDirectory,
        string runtimeDirectory,
        CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(configuration);
        cancellationToken.ThrowIfCancellationRequested();

        string shimRoot = await ExtractShimAsync(assetDirectory, runtimeDirectory, configuration.ShimArchiveFile, cancellationToken).ConfigureAwait(false);
        string shim = FindFile(shimRoot, configuration.ShimEfiFile)
            ?? throw new InvalidDataException(configuration.ShimArchiveFile + " does not contain " + configuration.ShimEfiFile + ".");
        ZTDBootAssetService.EnsurePeFile(shim, false);

        string shimDirectory = Path.GetDirectoryName(shim)!;
        string mok = string.IsNullOrWhiteSpace(configuration.ShimMokManagerEfiFile)
            ? Path.Combine(shimDirectory, "mmx64.efi")
            : ZTDBootAssetService.ResolveConfiguredPath(assetDirectory, configuration.ShimMokManagerEfiFile);
        ZTDBootAssetService.EnsurePeFile(mok, false);

        string fallback = string.IsNullOrWhiteSpace(configuration.ShimFallbackEfiFile)
            ? Path.Combine(shimDirectory, "fbx64.efi")
            : ZTDBootAssetService.ResolveConfiguredPath(assetDirectory, configuration.ShimFallbackEfiFile);
        if (File.Exists(fallback))
        {
            ZTDBootAssetService.EnsurePeFile(fallback, false);
        }
        else
        {
            fallback = null;
        }

        // The shim's sidecar digest, when the package has one, must match the extracted shim.
        string sidecar = FindFile(shimRoot, configuration.ShimSha256File) ?? ZTDBootAssetService.ResolveConfiguredPath(assetDirectory, configuration.ShimSha256File);
        if (File.Exists(sidecar))
        {
            Match match = ChecksumPattern.Match(await File.ReadAllTextAsync(sidecar, cancellationToken).ConfigureAwait(false));
            if (!match.Success || !string.Equals(match.Value.ToUpperInvariant(), await ZTDBootAssetService.ComputeSha256Async(shim, cancellationToken).ConfigureAwait(false), StringComparison.Ordinal))
            {
                throw new InvalidDataException("SHIM does not match its SHA-256 checksum.");
            }
        }

        string bootSource;
        string bootSha256;
        if (!string.IsNullOrWhiteSpace(configuration.BootEfiUrl))
        {
            // A URL cannot be hashed here; its payload hash must be configured.
            bootSource = configuration.BootEfiUrl;
            bootSha256 = configuration.ShimPayloadSha256;
        }
        else
        {
            bootSource = ZTDBootAssetService.ResolveConfiguredPath(assetDirectory, configuration.BootEfiFile);
            ZTDBootAssetService.EnsurePeFile(bootSource, false);
            bootSha256 = await ZTDBootAssetService.ComputeSha256Async(bootSource, cancellationToken).ConfigureAwait(false);
            if (!string.IsNullOrWhiteSpace(configuration.ShimPayloadSha256) &&
                !string.Equals(configuration.ShimPayloadSha256.ToUpperInvariant(), bootSha256, StringComparison.Ordinal))
            {
                throw new InvalidDataException("Boot EFI does not match the configured payload SHA-256.");
            }
        }

        return new ZTDPreparedAssets
        {
            ShimEfiFile = shim,
            MokManagerEfiFile = mok,
            FallbackEfiFile = fallback,
            BootEfiSource = bootSource,
            BootEfiSha256 = bootSha256
        };
    }

    /// <summary>
    /// Extracts the archive once per content (folder keyed by its hash) and returns that folder.
    /// </summary>
    private static async Task<string> ExtractShimAsync(string packageRoot, string runtimeDirectory, string archiveName, CancellationToken cancellationToken)
    {
        string archivePath = ZTDBootAssetService.ResolveConfiguredPath(packageRoot, archiveName);
        ZTDBootAssetService.EnsureNonEmptyFile(archivePath);
        string hash = await ZTDBootAssetService.ComputeSha256Async(archivePath, cancellationToken).ConfigureAwait(false);
        string versionRoot = Path.Combine(runtimeDirectory, "shim-x64", hash[..24]);
        if (Directory.Exists(versionRoot))
        {
            return versionRoot;
        }

        string stagingRoot = Path.Combine(runtimeDirectory, $"shim-x64-staging-{Guid.NewGuid():N}");
        Directory.CreateDirectory(stagingRoot);
        try
        {
            using (ZipArchive archive = ZipFile.OpenRead(archivePath))
            {
                if (archive.Entries.Count == 0 || archive.Entries.Any(entry => entry.FullName.Replace('\\', '/').Split('/').Any(part => part is "..")))
                {
                    throw new InvalidDataException(archiveName + " contains an unexpected directory layout.");
                }
            }

            await Task.Run(() => ZipFile.ExtractToDirectory(archivePath, stagingRoot, overwriteFiles: false), cancellationToken).ConfigureAwait(false);
            Directory.CreateDirectory(Path.GetDirectoryName(versionRoot)!);
            Directory.Move(stagingRoot, versionRoot);
            return versionRoot;
        }
        finally
        {
            if (Directory.Exists(stagingRoot))
            {
                Directory.Delete(stagingRoot, recursive: true);
            }
        }
    }

    private static string FindFile(string root, string name)
    {
        if (string.IsNullOrWhiteSpace(name) || Path.IsPathRooted(name))
        {
            return null;
        }
        return Directory.EnumerateFiles(root, Path.GetFileName(name), SearchOption.AllDirectories).FirstOrDefault();
    }
}

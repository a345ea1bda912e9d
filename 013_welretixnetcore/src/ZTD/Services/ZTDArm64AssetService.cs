/*
 * Prepares ARM64 boot assets by returning a copy of the configuration with resolved and checked
 * EFI paths, or the same configuration when no ARM64 setting is present. The boot EFI comes from a
 * configured file or URL or, with EnableArm64 alone, from a default file in the share, which must
 * hash-match the deployed copy. With Arm64UseShim the shim, MOK manager and optional fallback EFIs
 * are taken from settings or, when no shim file or URL is given, extracted from a zip archive.
 * Extractions are cached under runtimeDirectory in a directory named from the archive's SHA-256
 * prefix, staged in a unique directory first and moved into place once validated.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ZTD.Models;

namespace ZTD.Services;

public static class ZTDArm64AssetService
{
    /// <summary>
    /// Order sets priority: FindAndValidateShim tries each name in turn and returns the first match
    /// that has an mmaa64.efi beside it.
    /// </summary>
    private static readonly string[] PreferredShimNames =
    [
        "shimaa64.efi.signed.latest",
        "shimaa64.efi.signed",
        "shimaa64.efi.dualsigned",
        "shimaa64.efi"
    ];

    /// <summary>
    /// True if any ARM64 flag is set or any ARM64 path, URL, hash or signing setting is non-blank;
    /// with all of them false or blank, PrepareAsync returns the configuration unchanged.
    /// </summary>
    public static bool IsRequested(ZTDConfiguration configuration)
    {
        ArgumentNullException.ThrowIfNull(configuration);
        return configuration.EnableArm64 ||
               configuration.Arm64UseShim ||
               !string.IsNullOrWhiteSpace(configuration.Arm64BootEfiFile) ||
               !string.IsNullOrWhiteSpace(configuration.Arm64BootEfiUrl) ||
               !string.IsNullOrWhiteSpace(configuration.Arm64ShimEfiFile) ||
               !string.IsNullOrWhiteSpace(configuration.Arm64ShimEfiUrl) ||
               !string.IsNullOrWhiteSpace(configuration.Arm64ShimMokManagerEfiFile) ||
               !string.IsNullOrWhiteSpace(configuration.Arm64ShimFallbackEfiFile) ||
               !string.IsNullOrWhiteSpace(configuration.Arm64ShimPayloadSha256) ||
               configuration.Arm64ShimCreateSigningCertificate ||
               !string.IsNullOrWhiteSpace(configuration.Arm64ShimSigningPfxFile) ||
               !string.IsNullOrWhiteSpace(configuration.Arm64ShimSigningPfxPassword) ||
               !string.IsNullOrWhiteSpace(configuration.Arm64ShimSigningPfxPasswordEnv) ||
               !string.IsNullOrWhiteSpace(configuration.Arm64ShimSigningCertificateThumbprint) ||
               !string.IsNullOrWhiteSpace(configuration.Arm64ShimSignToolPath);
    }

    public static async Task<ZTDConfiguration> PrepareAsync(
        string packageRoot,
        string runtimeDirectory,
        ZTDConfiguration configuration,
        CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(configuration);
        if (!IsRequested(configuration))
        {
            return configuration;
        }

        cancellationToken.ThrowIfCancellationRequested();

        string bootFile = configuration.Arm64BootEfiFile;
        // The default boot file is used only when EnableArm64 is set with neither a file nor a
        // URL; the share copy is accepted only if its SHA-256 string equals that of the deployed
        // copy under ordinal comparison.
        if (configuration.EnableArm64 &&
            string.IsNullOrWhiteSpace(bootFile) &&
            string.IsNullOrWhiteSpace(configuration.Arm64BootEfiUrl))
        {
            bootFile = Path.Combine(welreTix.netcore.GlobalData.PATH_AGENT_PROVIDE_SHARE_ZTD, "welretix-loader.arm64.efi");
            string priorBootFile = Path.Combine(welreTix.netcore.GlobalData.PATH_AGENT_DEPLOYMENTS_ZTD, "welretix-loader.arm64.efi");

            ZTDBootAssetService.EnsurePeFile(priorBootFile, true);
            ZTDBootAssetService.EnsurePeFile(bootFile, true);

            string sourceHash = await ZTDBootAssetService.ComputeSha256Async(priorBootFile, cancellationToken).ConfigureAwait(false);
            string existingHash = await ZTDBootAssetService.ComputeSha256Async(bootFile, cancellationToken).ConfigureAwait(false);
            if (!string.Equals(sourceHash, existingHash, StringComparison.Ordinal))
            {
                throw new InvalidDataException("ARM64 EFI in the share does not match the current deployed EFI package.");
            }
        }

        // Reached when ARM64 was requested through some other setting, such as Arm64UseShim alone,
        // without any boot file or URL.
        if (string.IsNullOrWhiteSpace(bootFile) && string.IsNullOrWhiteSpace(configuration.Arm64BootEfiUrl))
        {
            throw new ArgumentException("ARM64 requires a boot EFI file or URL.");
        }

        if (!string.IsNullOrWhiteSpace(bootFile))
        {
            // When only a URL is configured, bootFile stays blank and no local file check is made.
            bootFile = ZTDBootAssetService.ResolveConfiguredPath(packageRoot, bootFile);
            ZTDBootAssetService.EnsurePeFile(bootFile, true);
        }

        if (!configuration.Arm64UseShim)
        {
            // Without SHIM only the boot file path is rewritten; the shim-related settings are
            // left as configured.
            return configuration with { Arm64BootEfiFile = bootFile };
        }

        string shimFile = configuration.Arm64ShimEfiFile;
        string mokFile = configuration.Arm64ShimMokManagerEfiFile;
        string fallbackFile = configuration.Arm64ShimFallbackEfiFile;

        // Extraction happens only when neither a shim file nor a shim URL is configured.
        if (string.IsNullOrWhiteSpace(shimFile) && string.IsNullOrWhiteSpace(configuration.Arm64ShimEfiUrl))
        {
            (shimFile, string? extractedMokFile, string? extractedFallbackFile) = await ExtractShimAsync(
                packageRoot,
                runtimeDirectory,
                configuration.Arm64ShimArchiveFile,
                cancellationToken).ConfigureAwait(false);
            // Explicit MOK and fallback settings take priority over the extracted files; an empty
            // setting (the default) takes the extracted one.
            mokFile = string.IsNullOrWhiteSpace(mokFile) ? extractedMokFile : mokFile;
            fallbackFile = string.IsNullOrWhiteSpace(fallbackFile) ? extractedFallbackFile : fallbackFile;
        }

        // With a shim URL and no file, shimFile stays blank and is not checked, yet a local MOK
        // manager is still required below.
        if (!string.IsNullOrWhiteSpace(shimFile))
        {
            shimFile = ZTDBootAssetService.ResolveConfiguredPath(packageRoot, shimFile);
            ZTDBootAssetService.EnsurePeFile(shimFile, true);
        }

        // The MOK manager is mandatory in every SHIM case, whether it was configured or extracted;
        // the fallback is optional.
        if (string.IsNullOrWhiteSpace(mokFile))
        {
            throw new ArgumentException("ARM64 SHIM requires the matching mmaa64.efi MOK manager.");
        }

        mokFile = ZTDBootAssetService.ResolveConfiguredPath(packageRoot, mokFile);
        ZTDBootAssetService.EnsurePeFile(mokFile, true);

        if (!string.IsNullOrWhiteSpace(fallbackFile))
        {
            fallbackFile = ZTDBootAssetService.ResolveConfiguredPath(packageRoot, fallbackFile);
            ZTDBootAssetService.EnsurePeFile(fallbackFile, true);
        }

        return configuration with
        {
            Arm64BootEfiFile = bootFile,
            Arm64ShimEfiFile = shimFile,
            Arm64ShimMokManagerEfiFile = mokFile,
            Arm64ShimFallbackEfiFile = fallbackFile
        };
    }

    /// <summary>
    /// The cache key is the first 24 hex characters of the archive's SHA-256, so a changed archive
    /// gets a new directory while an existing directory for the same archive is reused without
    /// extracting again.
    /// </summary>
    private static async Task<(string Shim, string Mok, string Fallback)> ExtractShimAsync(
        string packageRoot,
        string runtimeDirectory,
        string archiveName,
        CancellationToken cancellationToken)
    {
        string archivePath = ZTDBootAssetService.ResolveConfiguredPath(packageRoot, archiveName);
        ZTDBootAssetService.EnsureNonEmptyFile(archivePath);
        string hash = await ZTDBootAssetService.ComputeSha256Async(archivePath, cancellationToken).ConfigureAwait(false);
        string versionRoot = Path.Combine(runtimeDirectory, "shim-arm64", hash[..24]);
        if (Directory.Exists(versionRoot))
        {
            return FindAndValidateShim(versionRoot);
        }

        // The GUID in "N" format (32 hex digits, no hyphens) gives each run its own staging
        // directory, so a failed or concurrent extraction never writes into versionRoot.
        string stagingRoot = Path.Combine(runtimeDirectory, $"shim-arm64-staging-{Guid.NewGuid():N}");
        Directory.CreateDirectory(stagingRoot);
        try
        {
            using (ZipArchive archive = ZipFile.OpenRead(archivePath))
            {
                // Since && binds tighter than ||, an entry is rejected if it lies outside
                // "arm64-shim/" or has any "." or ".." segment, e.g. "other/shimaa64.efi" and
                // "arm64-shim/../x" both fail, as does an empty archive.
                if (archive.Entries.Count == 0 ||
                    archive.Entries.Any(entry =>
                    {
                        string name = entry.FullName.Replace('\\', '/');
                        return !name.Equals("arm64-shim", StringComparison.OrdinalIgnoreCase) &&
                               !name.StartsWith("arm64-shim/", StringComparison.OrdinalIgnoreCase) ||
                               name.Split('/').Any(part => part is "." or "..");
                    }))
                {
                    throw new InvalidDataException("arm64-shim.zip contains an unexpected directory layout.");
                }
            }

            // The token only stops the task from starting, not the extraction itself, so
            // cancellation is checked again once it finishes.
            await Task.Run(() => ZipFile.ExtractToDirectory(archivePath, stagingRoot, overwriteFiles: false), cancellationToken)
                .ConfigureAwait(false);
            cancellationToken.ThrowIfCancellationRequested();
            // Validating in staging first ensures an incomplete set is never moved into the cache
            // directory.
            FindAndValidateShim(stagingRoot);
            Directory.CreateDirectory(Path.GetDirectoryName(versionRoot)!);
            // After a successful move the staging path no longer exists, so the finally block
            // deletes only staging left by a failure or cancellation.
            Directory.Move(stagingRoot, versionRoot);
            // The lookup is repeated so the returned paths point into versionRoot rather than the
            // staging directory that was moved away.
            return FindAndValidateShim(versionRoot);
        }
        finally
        {
            if (Directory.Exists(stagingRoot))
            {
                Directory.Delete(stagingRoot, recursive: true);
            }
        }
    }

    /// <summary>
    /// Searches each preferred name recursively under root, skipping any candidate without
    /// mmaa64.efi in the same directory; the fallback fbaa64.efi is optional and returned as null
    /// when absent, and the method throws if no candidate qualifies.
    /// </summary>
    private static (string Shim, string Mok, string Fallback) FindAndValidateShim(string root)
    {
        foreach (string name in PreferredShimNames)
        {
            foreach (string shimPath in Directory.EnumerateFiles(root, name, SearchOption.AllDirectories))
            {
                string directory = Path.GetDirectoryName(shimPath)!;
                string mok = Path.Combine(directory, "mmaa64.efi");
                string fallback = Path.Combine(directory, "fbaa64.efi");
                if (!File.Exists(mok))
                {
                    continue;
                }

                ZTDBootAssetService.EnsurePeFile(shimPath, true);
                ZTDBootAssetService.EnsurePeFile(mok, true);
                if (File.Exists(fallback))
                {
                    ZTDBootAssetService.EnsurePeFile(fallback, true);
                }

                return (shimPath, mok, File.Exists(fallback) ? fallback : null!);
            }
        }

        throw new InvalidDataException("arm64-shim.zip does not contain a complete signed shimaa64.efi/mmaa64.efi set.");
    }
}

using welreTix.netcore.Controller;
using welreTix.netcore.Controller.DownloadPackageController.Helper;
using welreTix.netcore.Controller.DownloadPackageController.Models;
using welreTix.netcore.Data;
using Microsoft.Extensions.Logging;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace welreTix.netcore.Helper
{
    /// <summary>
    /// Checks a package's hash against the server, then downloads, verifies and unpacks it into its
    /// install root under a cross-process file lock.
    /// </summary>
    public sealed class DownloadPackageManager
    {
        private readonly ILogger _logger;
        private readonly FileDownloader _downloader;
        private readonly ZipExtractor _extractor;
                private readonly Func<CancellationToken, Task<AgentVersionState>> _getState; // or inject a provider

        public DownloadPackageManager(
            FileDownloader downloader,
            ZipExtractor extractor,
            Func<CancellationToken, Task<AgentVersionState>> getAgentVersionStateAsync,
            ILogger log)
        {
            _downloader = downloader;
            _extractor = extractor;
            _getState = getAgentVersionStateAsync;
            _logger = log;
        }

        private Task<AgentVersionState> GetAgentVersionStateAsync(CancellationToken ct) =>          _getState(ct);

        /// <summary>
        /// Returns true when the package was installed, or with onlyCheck when an install or repair
        /// is needed; false when up to date or the lock is held.
        /// </summary>
        public async Task<bool> VerifyAndDownloadPackage(
            bool updateCache,
            AgentPackageType packageType,
            CancellationToken ct = default,
            bool onlyCheck = false)
        {
            var options = DownloadPackageHelpers.GetInstallPathForEnum(packageType);
            var downloadOptions = DownloadPackageHelpers.GetDownloadOptions(packageType, options);

            // 1) Get desired target version (only thing we need from server)
            var state = await GlobalData.Connection.GetAgentProduktVersion(packageType, ct);

            // 2) Build URI + normalized target hash
            var zipUri = DownloadPackageHelpers.BuildZipUri(state);
            // Normalized so it can be compared with the lowercased local hash and the computed
            // file hash.
            var remoteHash = DownloadPackageHelpers.NormalizeSha256(state.ValidationHash);

            // 3) Ensure install and state directories exist (state also holds lock + marker)
            var installRoot = downloadOptions.InstallRoot;
            var stateRoot = Path.Combine(installRoot, "state");

            // Each package type gets its own state subfolder named after the enum value
            var stateFolder = Path.Combine(stateRoot, packageType.ToString());

            EnsureDirectoryExists(installRoot);
            EnsureDirectoryExists(stateRoot);
            EnsureDirectoryExists(stateFolder);

            // 4) Cross-process lock (ALWAYS guard the whole "check + install" scope)
            var lockPath = Path.Combine(stateRoot, "install.lock");
            // A null lock means another holder has it; this call skips instead of waiting.
            var @lock = await FileLock.AcquireAsync(lockPath, ct);
            if (@lock is null)
            {
                _logger.LogInformation(
                    "PackageDownloader: Installation lock held. Skipping. PackageType={PackageType}",
                    packageType);
                return false;
            }

            // Released when the method exits, covering the check, download and extraction
            // together.
            await using var _ = @lock;

            // 5) Determine marker also UNDER the lock (prevents concurrent writes/races)
            string extractedMarkerPath;
            string zipPath;
            string temporaryZipPath;

            var marker = downloadOptions.ExtractedMarkerFileName;
            var markerFileName = Path.GetFileName(marker);
            // Path.GetFileName strips any directory part so the marker always lands inside this
            // package's state folder.
            if (string.IsNullOrWhiteSpace(markerFileName))
                throw new InvalidOperationException($"Invalid extraction marker filename for '{packageType}'.");

            extractedMarkerPath = Path.Combine(stateFolder, markerFileName);

            _logger.LogInformation(
                "Verifying package. PackageType={PackageType} InstallRoot={InstallRoot} StateDirectory={StateDirectory} VersionId={VersionId} AgentVersion={AgentVersion} File={File}",
                packageType,
                installRoot,
                stateFolder,
                state.VersionId,
                state.AgentVersion,
                state.AgentMsiName);

            // 6) Compare with local cache baseline
            var localHash = getLocalPackageCache(packageType);
            // Blank cache values count as no hash, which forces a download.
            localHash = string.IsNullOrWhiteSpace(localHash) ? null : localHash.Trim().ToLowerInvariant();

            bool hashMatches = localHash != null &&
                               string.Equals(remoteHash, localHash, StringComparison.OrdinalIgnoreCase);

            // The marker is written only after a complete extraction, so its absence means a
            // repair is needed even when the hash matches.
            bool extractionCompleted = File.Exists(extractedMarkerPath);

            if (hashMatches && extractionCompleted)
            {
                _logger.LogInformation(
                    "Package up to date. PackageType={PackageType} Hash={Hash}",
                    packageType,
                    remoteHash);
                return false;
            }

            if (onlyCheck)
            {
                _logger.LogInformation(
                    "Package update/repair required. PackageType={PackageType} HashMatches={HashMatches} ExtractionCompleted={ExtractionCompleted}",
                    packageType,
                    hashMatches,
                    extractionCompleted);
                return true;
            }

            ct.ThrowIfCancellationRequested();

            _logger.LogInformation(
                "Installing package. PackageType={PackageType} LocalHash={LocalHash} RemoteHash={RemoteHash} ExtractionCompleted={ExtractionCompleted}",
                packageType,
                localHash,
                remoteHash,
                extractionCompleted);

            var temporaryRoot = Path.GetTempPath();

            // Temp subfolder per package type, so parallel downloads don't overwrite each other's ZIPs
            var temporaryDir = Path.Combine(temporaryRoot, downloadOptions.TempSubFolder, packageType.ToString());

            EnsureDirectoryExists(temporaryDir);

            // Only the file name is used, so a path in the server value cannot place the ZIP
            // outside the temp folder.
            var zipName = Path.GetFileName(state.AgentMsiName); // e.g. m4ALLISOCreator.zip

            if (string.IsNullOrWhiteSpace(zipName))
                throw new InvalidOperationException($"Invalid package filename for package type '{packageType}'.");

            zipPath = Path.Combine(temporaryDir, zipName);
            // Downloading to a separate name keeps a partial or unverified file from ever sitting
            // at the final path.
            temporaryZipPath = zipPath + ".download";

            try
            {
                // ------------------------------------------------------------
                // Download + verify temp archive
                // ------------------------------------------------------------
                TryDelete(temporaryZipPath);

                _logger.LogInformation(
                    "Downloading package archive. PackageType={PackageType} Uri={Uri}",
                    packageType,
                    zipUri);

                await _downloader.DownloadToFileAsync(zipUri, temporaryZipPath, ct);

                // A mismatch throws before anything is moved or extracted, leaving the installed
                // files and marker as they were.
                var downloadedHash = await Sha256Util.ComputeFileSha256Async(temporaryZipPath, ct);

                if (!string.Equals(downloadedHash, remoteHash, StringComparison.OrdinalIgnoreCase))
                {
                    _logger.LogError(
                        "Downloaded package hash validation failed. PackageType={PackageType} ExpectedHash={ExpectedHash} ActualHash={ActualHash}",
                        packageType,
                        remoteHash,
                        downloadedHash);

                    throw new InvalidOperationException(
                        $"Package hash mismatch for package type '{packageType}'. " +
                        $"Expected={remoteHash}, Actual={downloadedHash}");
                }

                ct.ThrowIfCancellationRequested();

                // ------------------------------------------------------------
                // Promote verified archive to stable path
                // ------------------------------------------------------------
                File.Move(temporaryZipPath, zipPath, overwrite: true);

                // Remove marker BEFORE extracting
                TryDelete(extractedMarkerPath);

                _logger.LogInformation(
                    "Extracting package archive. PackageType={PackageType} InstallRoot={InstallRoot}",
                    packageType,
                    installRoot);

                _extractor.ExtractZip(zipPath, installRoot);
                ct.ThrowIfCancellationRequested();

                // ------------------------------------------------------------
                // Persist state
                // ------------------------------------------------------------
                await File.WriteAllTextAsync(
                    extractedMarkerPath,
                    DateTimeOffset.UtcNow.ToString("O"),
                    ct);

                // The cache hash is written only after the marker, so a crash in between leads to
                // a reinstall rather than a false up-to-date state.
                writeLocalPackageCache(packageType, remoteHash);

                if (updateCache)
                {
                    try
                    {
                        await GlobalData.CurrentLocalCache.CompareAndSendCacheData();
                    }
                    catch (OperationCanceledException) when (ct.IsCancellationRequested)
                    {
                        throw;
                    }
                    catch (Exception ex)
                    {
                        _logger.LogWarning(ex,
                            "Package installed, but cache synchronization failed. PackageType={PackageType}",
                            packageType);
                    }
                }

                _logger.LogInformation(
                    "Package installed or updated successfully. PackageType={PackageType} Hash={Hash} StateDirectory={StateDirectory}",
                    packageType,
                    remoteHash,
                    stateFolder);

                return true;
            }
            finally
            {
                // Temp removal
                TryDelete(temporaryZipPath);
            }
        }

        private void writeLocalPackageCache(AgentPackageType packageType, string remoteHash)
        {
            GlobalData.CurrentLocalCache.UpdateActualCache(cache =>
            {
                switch (packageType)
                {
                    case AgentPackageType.zalriZaRustDesk:
                        cache.RustDeskZipHash = remoteHash;
                        break;
                    case AgentPackageType.zalriZaGatewayFiles:
                        cache.GatewayFilesZipHash = remoteHash;
                        break;
                    case AgentPackageType.m4ALLISOCreator:
                        cache.IsoCreatorZipHash = remoteHash;
                        break;
                    case AgentPackageType.zalriZaAgent:
                        cache.AgentZipHash = remoteHash;
                        break;
                    case AgentPackageType.m4ALLZTDBoot:
                        cache.ZeroTouchDeploymentZipHash = remoteHash;
                        break;
                    case AgentPackageType.m4ALLZTDBootFiles:
                        cache.ZeroTouchDeploymentFilesZipHash = remoteHash;
                        break;
                    case AgentPackageType.zalriZaZTDEfiFile:
                        cache.ZeroTouchDeploymentEfiZipHash = remoteHash;
                        break;
                }
            });
        }

        /// <summary>
        /// The zalriZaAgent type has no case here, so it always reads as null and is never reported
        /// up to date.
        /// </summary>
        private string? getLocalPackageCache(AgentPackageType packageType)
        {
            string? localHash = null;
            switch (packageType)
            {
                case AgentPackageType.zalriZaRustDesk:
                    localHash = GlobalData.CurrentLocalCache?.LocalDeviceCache?.RustDeskZipHash;
                    break;
                case AgentPackageType.zalriZaGatewayFiles:
                    localHash = GlobalData.CurrentLocalCache?.LocalDeviceCache?.GatewayFilesZipHash;
                    break;
                case AgentPackageType.m4ALLISOCreator:
                    localHash = GlobalData.CurrentLocalCache?.LocalDeviceCache?.IsoCreatorZipHash;
                    break;
                case AgentPackageType.m4ALLZTDBoot:
                    localHash = GlobalData.CurrentLocalCache?.LocalDeviceCache?.ZeroTouchDeploymentZipHash;
                    break;
                case AgentPackageType.zalriZaZTDEfiFile:
                    localHash = GlobalData.CurrentLocalCache?.LocalDeviceCache?.ZeroTouchDeploymentEfiZipHash;
                    break;
                case AgentPackageType.m4ALLZTDBootFiles:
                    localHash = GlobalData.CurrentLocalCache?.LocalDeviceCache?.ZeroTouchDeploymentFilesZipHash;
                    break;
            }

            return localHash;
        }

        private static void EnsureDirectoryExists(string path)
        {
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);
        }

        private static void TryDelete(string path)
        {
            try { if (File.Exists(path)) File.Delete(path); }
            catch { /* ignore */ }
        }
        private static void DeleteExtractedContentButKeepState(string installRoot)
        {
            if (!Directory.Exists(installRoot))
                return;

            foreach (var dir in Directory.EnumerateDirectories(installRoot))
            {
                // Trailing separators are trimmed so GetFileName returns the folder name rather
                // than an empty string.
                var name = Path.GetFileName(dir.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
                // The state folder holds the lock and markers and is kept.
                if (!name.Equals("state", StringComparison.OrdinalIgnoreCase))
                {
                    try { Directory.Delete(dir, recursive: true); } catch { }
                }
            }

            foreach (var file in Directory.EnumerateFiles(installRoot))
            {
                try { File.Delete(file); } catch { }
            }
        }
    }
}

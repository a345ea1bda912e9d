/*
 * Brings the local RustDesk install folder into line with the package that the current remote
 * state describes. A run fetches the state and takes a file lock in the state subfolder. It
 * returns early when the cached hash matches and the extracted marker exists. Otherwise it
 * downloads to a temporary file, checks the SHA-256, clears old content on a hash change, swaps
 * the zip in, extracts over InstallRoot, writes the marker and records the hash in the global
 * device cache. The state subfolder is never cleared, so the lock file survives.
 */
using welreTix.netcore.Controller.RustDeskController.Models;
using welreTix.netcore.Data;
using Microsoft.Extensions.Logging;
using System;

namespace welreTix.netcore.Controller.RustDeskController.Helper
{
    public sealed class RustDeskPackageManager
    {
        private readonly RustDeskPackageOptions _opt;

        // Provider: holt IMMER aktuellen State (API/Cache-basiert)
        private readonly Func<CancellationToken, Task<AgentVersionState>> _getState;

        private readonly FileDownloader _downloader;
        private readonly ZipExtractor _extractor;
        private readonly ILogger _log;

        public RustDeskPackageManager(
            RustDeskPackageOptions opt,
            Func<CancellationToken, Task<AgentVersionState>> getAgentVersionStateAsync,
            FileDownloader downloader,
            ZipExtractor extractor,
            ILogger log)
        {
            _opt = opt;
            _getState = getAgentVersionStateAsync;
            _downloader = downloader;
            _extractor = extractor;
            _log = log;
        }

        private Task<AgentVersionState> GetAgentVersionStateAsync(CancellationToken ct)
            => _getState(ct);


        /// <summary>
        /// Returns true only after a verified zip has been extracted and marked, and returns false
        /// on the up-to-date path. Bad state, a failed download or a hash mismatch throw before any
        /// installed content is removed.
        /// </summary>
        public async Task<bool> VerifyAndDownloadRuskDesk(bool updateCache, CancellationToken ct = default)
        {
            // Aktuelle Daten holen
            var state = await GetAgentVersionStateAsync(ct);

            var zipUri = RustDeskPackageHelpers.BuildZipUri(state);
            // Normalizing before any disk work means a malformed remote hash throws before a
            // folder is created or the lock is taken.
            var remoteHash = RustDeskPackageHelpers.NormalizeSha256(state.ValidationHash);

            // Runtime-State (Lock/Marker) in eigenen Ordner legen → NIE von Extract löschen
            var runtimeDir = Path.Combine(_opt.InstallRoot, "state");
            EnsureDirectoryExists(_opt.InstallRoot);
            EnsureDirectoryExists(runtimeDir);

            // AcquireAsync waits rather than skips while another run holds the file, so concurrent
            // calls run one after another. The lock is released when the method exits, including
            // by exception.
            await using var _ = await FileLock.AcquireAsync(Path.Combine(runtimeDir, "install.lock"), ct);
            if (_ == null)
            {
                _log.LogInformation("RustDesk update already running (lock held). Skipping this run.");
                return false;
            }

            var extractedMarker = Path.Combine(_opt.InstallRoot, _opt.ExtractedMarkerFileName);
            _log.LogInformation("RustDesk verify: InstallRoot={InstallRoot} VersionId={VersionId} AgentVersion={AgentVersion} File={File}",
               _opt.InstallRoot, state.VersionId, state.AgentVersion, state.AgentMsiName);

            // Lokaler Status vom Gerät (aus Cache)
            var localHash = GlobalData.CurrentLocalCache?.LocalDeviceCache?.RustDeskZipHash;
            // Both hashes are compared in trimmed lowercase form, and a blank cache value counts
            // as no local install.
            localHash = string.IsNullOrWhiteSpace(localHash) ? null : localHash.Trim().ToLowerInvariant();
            // Up-to-date? => NUR wenn auch wirklich installiert/extrahiert
            if (localHash != null &&
                string.Equals(remoteHash, localHash, StringComparison.OrdinalIgnoreCase) &&
                File.Exists(extractedMarker))
            {
                // ActualDeviceCache gets the hash on this path too, just as it does after an
                // install.
                GlobalData.CurrentLocalCache.ActualDeviceCache.RustDeskZipHash = remoteHash;
                _log.LogInformation("RustDesk up-to-date (cache hash match). Hash={Hash}", remoteHash);
                return false;
            }
            var tempRoot = Path.Combine(Path.GetTempPath(), _opt.TempSubFolder);
            EnsureDirectoryExists(tempRoot);

            // Only the file-name part of AgentMsiName is used locally, so a name like x/y.zip
            // lands as tempRoot/y.zip.
            var zipFileName = Path.GetFileName(state.AgentMsiName);
            var zipPath = Path.Combine(tempRoot, zipFileName);
            // Downloading to a .download sibling leaves any earlier zip at zipPath untouched until
            // the new file passes the hash check.
            var zipTmp = zipPath + ".download";

            _log.LogInformation("Downloading RustDesk zip from {Uri}", zipUri);

            await _downloader.DownloadToFileAsync(zipUri, zipTmp, ct);

            // Hash prüfen (immer vor dem Ersetzen)
            var onDisk = await Sha256Util.ComputeFileSha256Async(zipTmp, ct);
            // On a mismatch the downloaded file is removed and the exception is thrown while the
            // installed content is still in place.
            if (!string.Equals(onDisk, remoteHash, StringComparison.OrdinalIgnoreCase))
            {
                TryDelete(zipTmp);
                throw new InvalidOperationException($"RustDesk zip hash mismatch. Expected={remoteHash}, Actual={onDisk}");
            }

            // Content is wiped only when the hash differs, and only once the download has matched
            // it; a matching hash with a missing marker re-extracts over the existing files.
            if (localHash == null || !string.Equals(remoteHash, localHash, StringComparison.OrdinalIgnoreCase))
            {
                _log.LogInformation("RustDesk update required. LocalHash={LocalHash} RemoteHash={RemoteHash}", localHash, remoteHash);
                // Alte Version löschen (aber state bleibt)

                DeleteExtractedContentButKeepState(_opt.InstallRoot);

                // Marker ggf. auch entfernen (wird danach neu gesetzt)
                TryDelete(extractedMarker);
            }

            // Ersetzen (zipTmp -> zipPath)
            if (File.Exists(zipPath)) File.Delete(zipPath);
            // The old zip is deleted first because File.Move without the overwrite flag throws
            // when the target exists.
            File.Move(zipTmp, zipPath);

            // Hier generisch: sicher entpacken (überschreibt)
            _log.LogInformation("Extracting RustDesk zip to {InstallRoot}", _opt.InstallRoot);
            // Extraction overwrites same-named files. On the matching-hash path, with only the
            // marker missing, this restores the package files without clearing anything.
            _extractor.ExtractZip(zipPath, _opt.InstallRoot);

            // Marker: extracted ok
            await File.WriteAllTextAsync(extractedMarker, DateTimeOffset.UtcNow.ToString("O"), ct);

            // Lokalen Status im Cache aktualisieren (entweder sofort oder per CompareAndSendCacheData)
            GlobalData.CurrentLocalCache.ActualDeviceCache.RustDeskZipHash = remoteHash;

            // Optional: sofort senden (ganzer Cache)
            if (updateCache)
                await GlobalData.CurrentLocalCache.CompareAndSendCacheData();

            _log.LogInformation("RustDesk installed/updated. Hash={Hash}", remoteHash);
            return true;
        }

        private static void EnsureDirectoryExists(string path)
        {
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);
        }

        /// <summary>
        /// Removes every top-level folder except one named state (in any letter case), and every
        /// top-level file including the marker. Failures are swallowed one item at a time, so
        /// locked entries can remain.
        /// </summary>
        private static void DeleteExtractedContentButKeepState(string installRoot)
        {
            if (!Directory.Exists(installRoot))
                return;

            // 1) Ordner löschen, aber "state" nicht
            foreach (var dir in Directory.EnumerateDirectories(installRoot))
            {
                // TrimEnd keeps GetFileName from returning an empty name when a path ends in a
                // separator, which would let the state folder slip past the check.
                var name = Path.GetFileName(dir.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
                if (name.Equals("state", StringComparison.OrdinalIgnoreCase))
                    continue;

                try { Directory.Delete(dir, recursive: true); } catch { }
            }

            // 2) Top-Level Dateien löschen (auch .extracted!)
            foreach (var file in Directory.EnumerateFiles(installRoot))
            {
                try { File.Delete(file); } catch { }
            }
        }

        private static void TryDelete(string path)
        {
            try { if (File.Exists(path)) File.Delete(path); } catch { }
        }
    }
}

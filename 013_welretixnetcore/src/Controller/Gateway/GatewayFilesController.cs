/*
 * Keeps the API's view of a gateway device's provide share in step with the disk.
 * StartHandleProvideGatewayFiles runs under a one-slot semaphore. It creates the required
 * directories, checks that the ZTD drivers folder lies inside the provide root, walks the tree
 * with EnumerateGatewayDirectories, then runs SetActualFolders and SetActualFiles on that one
 * list, in that order. Each sync compares the scan with the last published snapshot held in
 * instance fields and calls the API only when something differs. File hashes are cached by path,
 * size and last write time, and re-hashed after 24 hours, with a per-scan budget limiting how many
 * are re-hashed.
 */
using welreTix.netcore.Data;
using welreTix.netcore.Interfaces;
using welreTix.netcore.Interfaces.Gateway;
using Microsoft.Extensions.Logging;
using System.Diagnostics;
using System.Security.Cryptography;
using welreTix.netcore.Controller.DownloadPackageController.Helper;
using System.Text;

namespace welreTix.netcore.Controller.Gateway
{
    /// <summary>
    /// GatewayFilesController handles tasks related to gateway file management.
    /// </summary>
    public class GatewayFilesController : IGatewayFilesController
    {
        /// <summary>
        /// Logger instance for logging diagnostic information.
        /// </summary>
        private readonly ILogger<GatewayFilesController> _logger;
        private readonly ISystemOperationHelper? _systemOperationHelper;

        public bool checkingDropzone { get; set; }

        public bool CheckingDropzone { get; set; }
        /// <summary>
        /// Snapshot of the file list last accepted by ReNewImageFiles. It is replaced only after
        /// that call returns, so a failed publish leaves the old snapshot and the next scan tries
        /// again.
        /// </summary>
        private readonly List<DeviceImageFilesDto> oldImageFiles = new();
        /// <summary>
        /// Folder paths from the last successful ReNewGatewayFolders call, without the provide root
        /// entry.
        /// </summary>
        private readonly List<string> oldImageFolders = new();
        /// <summary>
        /// A cached hash younger than this is reused without reading the file, as long as its size
        /// and write time still match.
        /// </summary>
        private static readonly TimeSpan HashRevalidationInterval = TimeSpan.FromHours(24);
        /// <summary>
        /// Together these cap periodic re-hashing at 2 files and 8 GiB (8,589,934,592 bytes) per
        /// scan; see PeriodicHashBudget.TryReserve for how they combine.
        /// </summary>
        private const int MaxPeriodicRehashesPerScan = 2;
        private const long MaxPeriodicRehashBytesPerScan = 8L * 1024 * 1024 * 1024;
        /// <summary>
        /// Matches path case rules to the platform. On Windows "C:\A\x.iso" and "c:\a\X.ISO" are
        /// one key in the hash cache, the scanned-path set and the folder sets; on Linux they are
        /// two.
        /// </summary>
        private static readonly StringComparer FilePathComparer =
            OperatingSystem.IsWindows() ? StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal;
        /// <summary>
        /// Keyed by full file path. Entries for paths missing from a complete scan are pruned at
        /// the end of SetActualFiles.
        /// </summary>
        private readonly Dictionary<string, FileHashCacheEntry> _fileHashCache = new(FilePathComparer);
        /// <summary>
        /// One-slot gate so that only one inventory run at a time touches the snapshot lists, the
        /// hash cache and the initialized flags, none of which are thread-safe.
        /// </summary>
        private readonly SemaphoreSlim _inventorySemaphore = new(1, 1);
        /// <summary>
        /// While false, the next sync publishes even when the scan matches the (empty) snapshot, so
        /// the first run always reaches the API.
        /// </summary>
        private bool _folderInventoryInitialized;
        private bool _fileInventoryInitialized;

        /// <summary>
        /// Initializes a new instance of the <see cref="GatewayFilesController"/> class.
        /// </summary>
        /// <param name="logger">Logger instance for diagnostic logging.</param>
        public GatewayFilesController(ILogger<GatewayFilesController> logger)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// A cached hash counts as current only while the file's Size and LastWriteTimeUtc equal
        /// these values. LastHashUtc only decides when a periodic recheck is due.
        /// </summary>
        private sealed class FileHashCacheEntry
        {
            public string Sha256 { get; init; } = string.Empty;
            public long Size { get; init; }
            public DateTime LastWriteTimeUtc { get; init; }
            public DateTimeOffset LastHashUtc { get; init; }
        }

        /// <summary>
        /// Created fresh for each SetActualFiles run, so the limits apply per scan and not over the
        /// controller's lifetime.
        /// </summary>
        private sealed class PeriodicHashBudget
        {
            public int RevalidatedFiles { get; private set; }
            public long RevalidatedBytes { get; private set; }
            public int DeferredFiles { get; set; }

            /// <summary>
            /// Returns true and records the reservation if a periodic re-hash may go ahead. The
            /// first file is always accepted, whatever its size, so a single file over 8 GiB can
            /// still be rechecked. Example: first file 6 GiB is accepted; a second of 3 GiB is
            /// refused because only 2 GiB remain; a second of 1 GiB is accepted, after which the
            /// 2-file limit refuses everything else.
            /// </summary>
            public bool TryReserve(long size)
            {
                if (RevalidatedFiles >= MaxPeriodicRehashesPerScan)
                    return false;

                // Comparing size with the remaining allowance, rather than adding it to the total,
                // cannot overflow. When the first file already exceeded 8 GiB the remainder is
                // negative, so any second file is refused.
                if (RevalidatedFiles > 0
                    && size > MaxPeriodicRehashBytesPerScan - RevalidatedBytes)
                {
                    return false;
                }

                RevalidatedFiles++;
                RevalidatedBytes += size;
                return true;
            }
        }



        /// <summary>
        /// Ensures the gateway provide directories exist and synchronizes the current
        /// folder and file inventory of the provide directory with the API.
        /// </summary>
        public async Task StartHandleProvideGatewayFiles()
        {
            // Checked once before waiting so that non-gateway devices never queue on the
            // semaphore, and again after acquiring it because the flag may change during the wait.
            if (!GlobalData.IsGatewayDevice)
            {
                return;
            }

            // No timeout or token: a concurrent call waits until the running inventory finishes,
            // then does its own full pass.
            await _inventorySemaphore.WaitAsync();
            try
            {
                if (!GlobalData.IsGatewayDevice)
                {
                    return;
                }


                // --------------------------------------------------
                // Prepare provide directory
                // --------------------------------------------------

                // Ensure provide directory exists
                _logger.LogInformation(
                    Controller.DownloadPackageController.Helper.DownloadPackageHelpers.EnsureDirectoryExists(GlobalData.PATH_AGENT_PROVIDE,
                    nameof(GlobalData.PATH_AGENT_PROVIDE)));

                // Ensure share directory exist
                _logger.LogInformation(
                    Controller.DownloadPackageController.Helper.DownloadPackageHelpers.EnsureDirectoryExists(GlobalData.PATH_AGENT_PROVIDE_SHARE,
                    nameof(GlobalData.PATH_AGENT_PROVIDE_SHARE)));

                // Ensure share files directory exist
                _logger.LogInformation(
                    Controller.DownloadPackageController.Helper.DownloadPackageHelpers.EnsureDirectoryExists(GlobalData.PATH_AGENT_PROVIDE_SHARE_FILES,
                    nameof(GlobalData.PATH_AGENT_PROVIDE_SHARE_FILES)));

                // Normalized absolute root without a trailing separator. It seeds the directory
                // walk and becomes includedDirectories[0], which SetActualFolders relies on.
                string providePath = Path.TrimEndingDirectorySeparator(
                    Path.GetFullPath(GlobalData.PATH_AGENT_PROVIDE));
                string zeroTouchDriversPath = Path.TrimEndingDirectorySeparator(
                    Path.GetFullPath(GlobalData.PATH_AGENT_PROVIDE_SHARE_ZTD_DRIVERS));
                // The drivers tree must be the provide root itself or lie below it. Otherwise the
                // method throws before creating it or publishing anything, and the finally block
                // still releases the semaphore.
                if (!IsSameOrChildDirectory(zeroTouchDriversPath, providePath))
                {
                    throw new InvalidOperationException(
                        "ZTD drivers directory must be inside PATH_AGENT_PROVIDE.");
                }

                _logger.LogInformation(
                    Controller.DownloadPackageController.Helper.DownloadPackageHelpers.EnsureDirectoryExists(
                        GlobalData.PATH_AGENT_PROVIDE_SHARE_ZTD_DRIVERS,
                        nameof(GlobalData.PATH_AGENT_PROVIDE_SHARE_ZTD_DRIVERS)));


                // --------------------------------------------------
                // Read file and dirs and send them to API
                // --------------------------------------------------

                var includedDirectories = EnumerateGatewayDirectories(providePath).ToList();

                // Folders are synced before files. If the folder sync throws, the file sync is
                // skipped for this run.
                await SetActualFolders(includedDirectories);
                await SetActualFiles(includedDirectories);


            }
            finally
            {
                // Released in finally so that an exception anywhere above cannot leave the gate
                // held and block every later call.
                _inventorySemaphore.Release();
            }
        }

        /// <summary>
        /// Prefix test with a separator appended, so "/data/provideX" is not taken as a child of
        /// "/data/provide", while "/data/provide" and "/data/provide/a" both match. The
        /// EndsInDirectorySeparator branch covers roots such as "C:\" or "/", whose separator
        /// TrimEndingDirectorySeparator keeps.
        /// </summary>
        private static bool IsSameOrChildDirectory(string candidate, string root)
        {
            StringComparison comparison = OperatingSystem.IsWindows()
                ? StringComparison.OrdinalIgnoreCase
                : StringComparison.Ordinal;
            string normalizedCandidate = Path.TrimEndingDirectorySeparator(Path.GetFullPath(candidate));
            string normalizedRoot = Path.TrimEndingDirectorySeparator(Path.GetFullPath(root));
            string rootPrefix = Path.EndsInDirectorySeparator(normalizedRoot)
                ? normalizedRoot
                : normalizedRoot + Path.DirectorySeparatorChar;
            return string.Equals(normalizedCandidate, normalizedRoot, comparison)
                || normalizedCandidate.StartsWith(rootPrefix, comparison);
        }

        /// <summary>
        /// Depth-first walk with an explicit stack, yielded lazily. The root comes first, and
        /// children come out in reverse of their enumeration order. Reparse points and folders
        /// whose name contains "ISOCreator" or "DROPZONE" in any case are never pushed, so their
        /// whole subtrees are left out. The drivers folder itself is yielded, but nothing below it.
        /// </summary>
        private static IEnumerable<string> EnumerateGatewayDirectories(string root)
        {
            StringComparison comparison = OperatingSystem.IsWindows()
                ? StringComparison.OrdinalIgnoreCase
                : StringComparison.Ordinal;
            string driversRoot = Path.TrimEndingDirectorySeparator(
                Path.GetFullPath(GlobalData.PATH_AGENT_PROVIDE_SHARE_ZTD_DRIVERS));
            Stack<string> pendingDirectories = new();
            pendingDirectories.Push(root);

            while (pendingDirectories.Count > 0)
            {
                string current = pendingDirectories.Pop();
                // Yielded before the drivers check, so the drivers root appears in the list;
                // SetActualFolders publishes it and SetActualFiles skips it.
                yield return current;

                // Subdirectories of the ZTD drivers tree are not published
                // as gateway share structure.
                if (IsSameOrChildDirectory(current, driversRoot))
                {
                    continue;
                }

                DirectoryInfo directory = new(current);
                foreach (DirectoryInfo subDirectory in directory.EnumerateDirectories("*", SearchOption.TopDirectoryOnly))
                {
                    // Skipping reparse points keeps the walk from following junctions or symbolic
                    // links, which could lead outside the root or back into an ancestor and loop.
                    if ((subDirectory.Attributes & FileAttributes.ReparsePoint) != 0
                        || subDirectory.Name.Contains("ISOCreator", StringComparison.OrdinalIgnoreCase)
                        || subDirectory.Name.Contains("DROPZONE", StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }

                    pendingDirectories.Push(subDirectory.FullName);
                }
            }
        }
        /// <summary>
        /// Scans the given directories (except the ZTD drivers tree) for files,
        /// reads the image type and backup attributes from NTFS ADS on Windows,
        /// determines each file's SHA256 hash (cached) and sends the inventory to the API when it changed.
        /// </summary>
        private async Task SetActualFiles(IReadOnlyList<string> includedDirectories)
        {
            var scanStopwatch = System.Diagnostics.Stopwatch.StartNew();
            List<DeviceImageFilesDto> fileList = [];
            HashSet<string> scannedPaths = new(FilePathComparer);
            PeriodicHashBudget hashBudget = new();
            int cacheHits = 0;
            int calculatedHashes = 0;

            string driversRoot = Path.TrimEndingDirectorySeparator(
                Path.GetFullPath(GlobalData.PATH_AGENT_PROVIDE_SHARE_ZTD_DRIVERS));
            try
            {
                foreach (var dir in includedDirectories)
                {
                    // Drops the drivers root and anything below it. The walk yields the drivers
                    // root itself, so this check keeps its files out of the inventory.
                    if (IsSameOrChildDirectory(dir, driversRoot))
                    {
                        continue;
                    }
                    // Top-level files only: subdirectories already appear as their own entries in
                    // includedDirectories.
                    var files = Directory.EnumerateFiles(dir);
                    foreach (var filePath in files)
                    {
                        FileInfo fileInfo = new(filePath);
                        // A file that vanishes or changes while being hashed throws an IOException
                        // (FileNotFoundException is one too). That aborts the whole scan through
                        // the catch below.
                        var (fileHash, fileSize, hashWasCached) =
                            await GetOrCalculateFileHashAsync(fileInfo, hashBudget);
                        if (hashWasCached)
                            cacheHits++;
                        else
                            calculatedHashes++;
                        // Recorded only after a successful hash. The pruning step uses this set to
                        // decide which cache entries are still live.
                        scannedPaths.Add(fileInfo.FullName);
                        ImageType? imageType = null;
                        BackupType? userBackup = null;
                        BackupType? driverBackup = null;
                        // The three attributes come from NTFS alternate data streams on Windows.
                        // On other systems they stay null, and so they compare equal between
                        // scans.
                        if (OperatingSystem.IsWindows())
                        {
                            imageType = ReadWindowsAdsEnum<ImageType>(filePath, "welreTix_imageType");
                            userBackup = ReadWindowsAdsEnum<BackupType>(filePath, "welreTix_userBackup");
                            driverBackup = ReadWindowsAdsEnum<BackupType>(filePath, "welreTix_driverBackup");
                        }
                        DeviceImageFilesDto newFile = new()
                        {
                            DeviceId = GlobalData.DeviceId,
                            FileName = fileInfo.Name,
                            Bootable = true,
                            FileHash = fileHash,
                            FilePath = fileInfo.DirectoryName,
                            FileExtention = fileInfo.Extension,
                            ImageType = imageType,
                            UserBackup = userBackup,
                            DriverBackup = driverBackup,
                            Size = fileSize
                        };

                        fileList.Add(newFile);
                    }
                }
            }
            catch (IOException exception)
            {
                _logger.LogWarning(exception,
                    "Gateway file scan failed because of an I/O error. Incomplete inventory was not published.");
                return;
            }
            catch (UnauthorizedAccessException exception)
            {
                _logger.LogWarning(exception,
                    "Gateway file scan failed because of missing filesystem permissions. Incomplete inventory was not published.");
                return;
            }

            // ToArray takes the stale keys first because entries cannot be removed from a
            // Dictionary while it is being enumerated.
            foreach (var stalePath in _fileHashCache.Keys.Where(path => !scannedPaths.Contains(path)).ToArray())
                _fileHashCache.Remove(stalePath);

            // Cheap checks first: the first run, or a different count, is already a change. With
            // equal counts, every current file must find an old entry at the same path with
            // identical fields, or the inventory counts as changed.
            bool hasInventoryChanged = !_fileInventoryInitialized
                || fileList.Count != oldImageFiles.Count;
            if (!hasInventoryChanged)
            {
                var oldFilesByPath = new Dictionary<string, DeviceImageFilesDto>(FilePathComparer);
                foreach (var oldFile in oldImageFiles)
                {
                    // Keyed the same way as the current files (directory plus name) and with the
                    // same comparer, so lookups match regardless of case on Windows.
                    oldFilesByPath[Path.Combine(oldFile.FilePath, oldFile.FileName)] = oldFile;
                }

                foreach (var currentFile in fileList)
                {
                    string currentPath = Path.Combine(currentFile.FilePath, currentFile.FileName);
                    if (oldFilesByPath.TryGetValue(currentPath, out var oldFile)
                        && oldFile.UserBackup == currentFile.UserBackup
                        && oldFile.DriverBackup == currentFile.DriverBackup
                        && oldFile.ImageType == currentFile.ImageType
                        && oldFile.Size == currentFile.Size
                        && oldFile.FileHash == currentFile.FileHash
                        && oldFile.Bootable == currentFile.Bootable
                        && oldFile.IsDefault == currentFile.IsDefault)
                    {
                        continue;
                    }
                    hasInventoryChanged = true;
                    break;
                }
            }

            // Periodic rechecks also come back with hashWasCached false, so they are subtracted to
            // get truly new or changed files. Example: 5 computed hashes, 2 of them rechecks,
            // gives NewOrChangedHashes=3.
            _logger.LogInformation(
                "GatewayFiles inventory: Files={Files}, CacheHits={CacheHits}, NewOrChangedHashes={Calculated}, PeriodicRechecks={PeriodicRechecks}, PeriodicDeferred={Deferred}, DurationMs={Duration}",
                fileList.Count, cacheHits, calculatedHashes - hashBudget.RevalidatedFiles,
                hashBudget.RevalidatedFiles, hashBudget.DeferredFiles, scanStopwatch.ElapsedMilliseconds);
            if (hasInventoryChanged)
            {
                _logger.LogInformation("Gateway image files changed; synchronizing {Count} files with API", fileList.Count);
                await GlobalData.hardwareRestClient.ReNewImageFiles(fileList);
                oldImageFiles.Clear();
                oldImageFiles.AddRange(fileList);
                _fileInventoryInitialized = true;
            }
        }
        /// <summary>
        /// Returns the hash, the size seen before hashing, and whether the hash came from the
        /// cache. A new or modified file is always hashed without using the budget; only an
        /// unchanged file whose hash is 24 hours old or more needs a budget reservation.
        /// </summary>
        private async Task<(string FileHash, long FileSize, bool HashWasCached)>
            GetOrCalculateFileHashAsync(FileInfo fileInfo, PeriodicHashBudget budget)
        {
            // FileInfo caches metadata, so Refresh is needed to compare against the file's current
            // state.
            fileInfo.Refresh();
            if (!fileInfo.Exists)
                throw new FileNotFoundException("Gateway file disappeared during inventory.", fileInfo.FullName);

            long sizeBefore = fileInfo.Length;
            DateTime lastWriteBefore = fileInfo.LastWriteTimeUtc;
            DateTimeOffset now = DateTimeOffset.UtcNow;
            if (_fileHashCache.TryGetValue(fileInfo.FullName, out var cached)
                && cached.Size == sizeBefore
                && cached.LastWriteTimeUtc == lastWriteBefore)
            {
                // Example: hashed 10 hours ago, so it is reused; 30 hours ago, so it needs a
                // budget slot. The now >= LastHashUtc check sends an entry with a future timestamp
                // (clock set back) to a recheck instead of trusting it.
                if (now >= cached.LastHashUtc && now - cached.LastHashUtc < HashRevalidationInterval)
                    return (cached.Sha256, sizeBefore, true);

                // When the budget is used up, the old hash is reported as cached and the file is
                // counted as deferred; it stays due and will compete for the budget on the next
                // scan.
                if (!budget.TryReserve(sizeBefore))
                {
                    budget.DeferredFiles++;
                    return (cached.Sha256, sizeBefore, true);
                }
            }

            string freshHash;
            try
            {
                freshHash = await CalculateFileHashAsync(fileInfo.FullName);
            }
            catch
            {
                // Drops the entry whenever hashing fails, so a later scan cannot reuse a hash that
                // was never confirmed.
                _fileHashCache.Remove(fileInfo.FullName);
                throw;
            }

            // Checked again after hashing. A size or write-time change means the hash may mix old
            // and new content, so the entry is removed and the scan aborts.
            fileInfo.Refresh();
            if (!fileInfo.Exists || fileInfo.Length != sizeBefore || fileInfo.LastWriteTimeUtc != lastWriteBefore)
            {
                _fileHashCache.Remove(fileInfo.FullName);
                throw new IOException(
                    $"Gateway file changed during SHA-256 calculation: {fileInfo.FullName}");
            }

            // Stores the size and write time from before hashing, which the check above showed are
            // unchanged. LastHashUtc is taken after hashing completes.
            _fileHashCache[fileInfo.FullName] = new FileHashCacheEntry
            {
                Sha256 = freshHash,
                Size = sizeBefore,
                LastWriteTimeUtc = lastWriteBefore,
                LastHashUtc = DateTimeOffset.UtcNow
            };
            return (freshHash, sizeBefore, false);
        }
        /// <summary>
        /// "file:stream" addresses an NTFS alternate data stream of that file. A missing stream, or
        /// text that Enum.TryParse cannot parse as a name or number of TEnum, gives null.
        /// </summary>
        private static TEnum? ReadWindowsAdsEnum<TEnum>(string filePath, string streamName)
            where TEnum : struct, System.Enum
        {
            string adsPath = $"{filePath}:{streamName}";
            if (!File.Exists(adsPath))
            {
                return null;
            }
            if (System.Enum.TryParse(File.ReadAllText(adsPath), out TEnum value))
                return value;
            return null;
        }

        /// <summary>
        /// Streams the file through SHA-256 with a 1 MiB buffer. FileShare.Read lets other readers
        /// open the file but refuses writers while the hash runs. Convert.ToHexString returns 64
        /// uppercase hex characters, which keeps the case-sensitive hash comparison in
        /// SetActualFiles consistent.
        /// </summary>
        private static async Task<string> CalculateFileHashAsync(string filePath)
        {
            await using var fileStream = new FileStream(
                filePath,
                FileMode.Open,
                FileAccess.Read,
                FileShare.Read,
                bufferSize: 1024 * 1024,
                options: FileOptions.SequentialScan | FileOptions.Asynchronous);

            byte[] hashBytes = await SHA256.HashDataAsync(fileStream);
            return Convert.ToHexString(hashBytes);
        }
        private async Task SetActualFolders(IReadOnlyList<string> includedDirectories)
        {
            var currentFolders = new HashSet<string>(FilePathComparer);
            // Starts at index 1 because index 0 is always the provide root, which is published
            // separately as a fixed entry below.
            for (int index = 1; index < includedDirectories.Count; index++)
            {
                currentFolders.Add(includedDirectories[index]);
            }
            // The count check short-circuits before a set is built. The set comparison then uses
            // the platform comparer, so on Windows a case-only rename counts as no change.
            bool hasInventoryChanged = !_folderInventoryInitialized
                || oldImageFolders.Count != currentFolders.Count
                || !new HashSet<string>(oldImageFolders, FilePathComparer).SetEquals(currentFolders);
            if (!hasInventoryChanged)
                return;

            // The root entry always comes first, under a fixed name and the unnormalized
            // GlobalData path. Example: with only the root on disk, the first run publishes just
            // this one entry.
            var folderList = new List<DeviceImageFilesFolderDto>(includedDirectories.Count)
            {
                new()
                {
                    DeviceId = GlobalData.DeviceId,
                    FolderName = "WELRETIX_gateway_files",
                    FolderPath = GlobalData.PATH_AGENT_PROVIDE
                }
            };
            // Sorted so that the same folder set always produces the same list order, regardless
            // of the stack order of the walk.
            foreach (var path in currentFolders.OrderBy(path => path, FilePathComparer))
            {
                var directoryInfo = new DirectoryInfo(path);
                folderList.Add(new()
                {
                    DeviceId = GlobalData.DeviceId,
                    FolderName = directoryInfo.Name,
                    FolderPath = directoryInfo.FullName
                });
            }

            _logger.LogInformation("Gateway folders changed; synchronizing {Count} folders", folderList.Count);
            await GlobalData.Connection.ReNewGatewayFolders(folderList);
            oldImageFolders.Clear();
            oldImageFolders.AddRange(currentFolders);
            _folderInventoryInitialized = true;
        }

        /// <summary>
        /// The script is Base64-encoded as UTF-16LE, the format -EncodedCommand expects, so quotes
        /// and special characters in it need no escaping. Returns true only on exit code 0; a
        /// non-zero exit logs stderr, and any exception, such as a failure to start the process,
        /// logs and returns false.
        /// </summary>
        private async Task<bool> RunPowerShellAsync(string command)
        {
            try
            {
                ProcessStartInfo psi = new()
                {
                    FileName = "powershell",
                    Arguments = $"-NoProfile -ExecutionPolicy Bypass -EncodedCommand {Convert.ToBase64String(Encoding.Unicode.GetBytes(command))}",
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    UseShellExecute = false,
                    CreateNoWindow = true
                };

                using Process process = new() { StartInfo = psi };
                process.Start();

                // Both pipes are drained concurrently before waiting for exit, so a child that
                // fills an output buffer cannot block forever. Stdout is read only to drain it.
                Task<string> stdOutTask = process.StandardOutput.ReadToEndAsync();
                Task<string> stdErrTask = process.StandardError.ReadToEndAsync();

                await process.WaitForExitAsync();

                string error = (await stdErrTask).Trim();
                _ = await stdOutTask;

                if (process.ExitCode != 0)
                {
                    _logger.LogError("PowerShell Fehler: " + error);
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError("PowerShell Exception: " + ex.Message);
                return false;
            }
        }


        /// <summary>
        /// Copies all directories and files from the specified source directory to the specified destination directory.
        /// </summary>
        /// <param name="sourceRoot">The path to the source directory. Must not be <see langword="null"/> or empty.</param>
        /// <param name="destinationRoot">The path to the destination directory. Must not be <see langword="null"/> or empty.</param>
        /// <param name="cancellationToken">A token that can be used to request cancellation of the operation.</param>
        /// <returns>A <see cref="Task"/> that represents the asynchronous copy operation.</returns>
        /// <exception cref="ArgumentException">Thrown if <paramref name="sourceRoot"/> or <paramref name="destinationRoot"/> is <see langword="null"/>, empty, or consists only of whitespace.</exception>
        /// <exception cref="DirectoryNotFoundException">Thrown if the source directory specified by <paramref name="sourceRoot"/> does not exist.</exception>
        /// <exception cref="OperationCanceledException">Thrown if the operation is canceled via <paramref name="cancellationToken"/>.</exception>
        private async Task CopyDirectoryAsync(string sourceRoot, string destinationRoot, CancellationToken cancellationToken = default)
        {
            if (string.IsNullOrWhiteSpace(sourceRoot))
                throw new ArgumentException("The source directory path must not be null, empty, or whitespace.", nameof(sourceRoot));
            if (string.IsNullOrWhiteSpace(destinationRoot))
                throw new ArgumentException("The destination directory path must not be null, empty, or whitespace.", nameof(destinationRoot));
            if (!Directory.Exists(sourceRoot))
                throw new DirectoryNotFoundException($"The source directory '{sourceRoot}' does not exist.");

            try
            {
                // 1. Check if the operation has been canceled
                cancellationToken.ThrowIfCancellationRequested();

                // 2. Create the root destination directory if it doesn't exist
                Directory.CreateDirectory(destinationRoot);

                // 3. Copy all subdirectories (structure only, no files)
                // EnumerateDirectories with SearchOption.AllDirectories lists all nested folders
                foreach (string directory in Directory.EnumerateDirectories(sourceRoot, "*", SearchOption.AllDirectories))
                {
                    // CHECK CANCELLATION: Important during long loops
                    cancellationToken.ThrowIfCancellationRequested();

                    // Determine the relative path (e.g., from "Source/Sub/Folder" to "Sub/Folder")
                    string relativePath = Path.GetRelativePath(sourceRoot, directory);
                    // Create the corresponding directory in the destination
                    System.IO.Directory.CreateDirectory(System.IO.Path.Combine(destinationRoot, relativePath));
                }

                // 4. Copy all files in parallel according to the parallelism option
                var parallelOption = new ParallelOptions
                {
                    MaxDegreeOfParallelism = 8, // Adjust degree of parallelism as necessary
                    CancellationToken = cancellationToken
                };
                // Files are copied with up to 8 in flight. Each keeps its path relative to
                // sourceRoot, so "src/a/b.txt" becomes "dst/a/b.txt". The parent folder is created
                // again per file in case it was not in the earlier listing.
                await Parallel.ForEachAsync(Directory.EnumerateFiles(sourceRoot, "*", SearchOption.AllDirectories), parallelOption, async (sourceFile, token) =>
                {
                    string relativePath = Path.GetRelativePath(sourceRoot, sourceFile);
                    string destFile = System.IO.Path.Combine(destinationRoot, relativePath);
                    string? destDir = System.IO.Path.GetDirectoryName(destFile);
                    if (!string.IsNullOrWhiteSpace(destDir))
                    {
                        System.IO.Directory.CreateDirectory(destDir);
                    }
                    await CopyFileAsync(sourceFile, destFile, token);
                });
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                _logger.LogError(ex, "An error occurred while copying directory from {SourceDirectory} to {DestinationDirectory}.", sourceRoot, destinationRoot);
                throw;
            }
        }


        /// <summary>
        /// Asynchronously copies the contents of a source file to a destination file.
        /// </summary>
        /// <param name="sourceFile">The path to the source file. Cannot be <see langword="null"/>, empty, or whitespace.</param>
        /// <param name="destFile">The path to the destination file. Cannot be <see langword="null"/>, empty, or whitespace.</param>
        /// <param name="cancellationToken">A <see cref="CancellationToken"/> to observe while waiting for the task to complete. The task will be
        /// canceled if the token is triggered.</param>
        /// <returns>A task that represents the asynchronous copy operation.</returns>
        /// <exception cref="ArgumentException">Thrown when <paramref name="sourceFile"/> or <paramref name="destFile"/> is <see langword="null"/>, empty,
        /// or consists only of whitespace.</exception>
        /// <exception cref="FileNotFoundException">Thrown when the file specified by <paramref name="sourceFile"/> does not exist.</exception>
        /// <exception cref="OperationCanceledException">Thrown when the operation is canceled via the <paramref name="cancellationToken"/>.</exception>
        /// <exception cref="Exception">Thrown for any other errors that occur during the file copy operation.</exception>
        private async Task CopyFileAsync(string sourceFile, string destFile, CancellationToken cancellationToken = default)
        {
            // Check for null or empty arguments
            if (string.IsNullOrWhiteSpace(sourceFile))
                throw new ArgumentException("The source file path must not be null, empty, or whitespace.", nameof(sourceFile));
            if (string.IsNullOrWhiteSpace(destFile))
                throw new ArgumentException("The destination file path must not be null, empty, or whitespace.", nameof(destFile));
            // Validate source file exists
            if (!System.IO.File.Exists(sourceFile))
                throw new FileNotFoundException("The source file does not exist.", sourceFile);
            try
            {
                // 4 MiB buffers on both streams. Disposal uses ConfigureAwait(false), so the
                // continuation does not return to a captured context.
                FileStream source = new(sourceFile, FileMode.Open, FileAccess.Read, FileShare.Read, 4 * 1024 * 1024, FileOptions.SequentialScan | FileOptions.Asynchronous);
                await using (source.ConfigureAwait(false))
                {
                    // FileMode.Create overwrites and truncates an existing destination, and
                    // FileShare.None keeps other processes from opening it until the copy
                    // finishes.
                    FileStream dest = new(destFile, FileMode.Create, FileAccess.Write, FileShare.None, 4 * 1024 * 1024, FileOptions.SequentialScan | FileOptions.Asynchronous);
                    await using (dest.ConfigureAwait(false))
                    {
                        await source.CopyToAsync(dest, 4 * 1024 * 1024, cancellationToken);
                    }
                }
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                _logger.LogError(ex, "An error occurred while copying file from {SourceFile} to {DestinationFile}.", sourceFile, destFile);
                throw;
            }
        }
    }
}

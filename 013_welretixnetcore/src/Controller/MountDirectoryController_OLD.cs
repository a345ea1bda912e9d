/*
 * Keeps a gateway device's provide folder stocked with a downloaded, unpacked tool archive, then
 * reports that folder's subfolders and files to a remote service, sending each list only when it
 * differs from the last one sent. On other devices it only removes the provide folder when it
 * holds no top-level files. It also stages an installer package with an assignment JSON, and
 * unpacks ISO images from a drop folder: it mounts each image with PowerShell, copies its
 * contents, dismounts it, then deletes it. Change detection depends on per-instance snapshots, so
 * the same instance must be reused across calls. A static flag keeps archive downloads from
 * overlapping, and an atomic integer flag does the same for ISO checks.
 */
using welreTix.netcore;
using welreTix.netcore.Data;
using Microsoft.Extensions.Logging;
using System.Diagnostics;
using System.IO.Compression;
using System.Text;
using System.Text.RegularExpressions;

namespace welreTix.netcore.Controller
{
    /// <summary>
    /// The last-sent file and folder lists live on the instance, so a new instance has empty
    /// snapshots. On its first call it reports any non-empty folder tree, but an empty provide
    /// folder matches the empty snapshot and sends nothing.
    /// </summary>
    public class MountDirectoryController
    {
        /// <summary>
        /// Only instance methods use this logger; the static download and staging methods log
        /// through GlobalData.logger instead.
        /// </summary>
        private readonly ILogger<object> _logger;
        /// <summary>
        /// Shared by every instance. It is set while an archive download runs and cleared in a
        /// finally block, so a call made meanwhile returns at once without downloading or waiting.
        /// </summary>
        static bool DownloadAndExtractZipFileIsRunning = false;
        public bool checkingDropzone { get; set; }

        public MountDirectoryController(ILogger<object> logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Swapped with Interlocked.Exchange so that a second CheckAndExtractIsoAsync started while
        /// one is running sees 1 and returns instead of mounting the same image twice.
        /// </summary>
        int _checkingDropzone = 0; // 0 = frei, 1 = Prüfung läuft


        /// <summary>
        /// Holds the file list last passed to ReNewImageFiles. It is replaced only after that call
        /// completes, so if the call throws, the old snapshot stays and the next scan sends again.
        /// </summary>
        List<DeviceImageFilesDto> oldImageFiles = new List<DeviceImageFilesDto>();
        /// <summary>
        /// Holds every subfolder path found at the last folder report, including tool-archive
        /// folders that are left out of the list actually sent.
        /// </summary>
        List<string> oldImageFolders = new List<string>();
        /// <summary>
        /// Public entry to refresh the tool archive. Errors are logged inside and never reach the
        /// caller, and a call made while a download is running does nothing.
        /// </summary>
        public static async Task UpdateISOCreatorFiles()
        {
            await DownloadAndExtractZipFile();
            return;
        }
        /// <summary>
        /// Folders are reported before files on both gateway paths, and each report only goes out
        /// when its list changed.
        /// </summary>
        public async Task StartHandleProvideFiles()
        {
            if (GlobalData.IsGatewayDevice)
            {
                if (!Directory.Exists(GlobalData.PATH_AGENT_PROVIDE))
                {
                    // On the first run the folder is created and filled before anything is
                    // reported, so the first folder list already includes the unpacked archive.
                    Directory.CreateDirectory(GlobalData.PATH_AGENT_PROVIDE);
                    await DownloadAndExtractZipFile();
                    _logger.LogInformation("GALRINORGatewayfiles created!");
                    // Passing true sends the folder list even when its count happens to match the
                    // empty snapshot.
                    await SetActualFolders(true);
                }
                else
                {
                    // Only the presence of the extraction folder is checked; its contents are not,
                    // so a partly extracted archive is not downloaded again.
                    if (!Directory.Exists(GlobalData.PATH_AGENT_DEPLOYMENTS_ISOCREATOR))
                    {
                        //check if exist, otherwise download
                        await DownloadAndExtractZipFile();
                    }
                    await SetActualFolders();
                }

                await SetActualFiles();
            }
            else
            {
                // A non-gateway device deletes the provide folder only when it has no files at its
                // top level; subfolders are not counted here.
                if (Directory.Exists(GlobalData.PATH_AGENT_PROVIDE))
                {
                    var allFiles = Directory.GetFiles(GlobalData.PATH_AGENT_PROVIDE);
                    if (allFiles == null || allFiles.Count() == 0)
                    {
                        Directory.Delete(GlobalData.PATH_AGENT_PROVIDE);
                    }
                }
            }
        }

        /// <summary>
        /// Builds one entry per file under the provide folder, skipping tool, drop and shared
        /// folders, and sends the whole list only when it differs from the snapshot.
        /// </summary>
        private async Task SetActualFiles()
        {
            _logger.LogInformation("SetActualFiles");
            bool forceChanges = false;
            var allFiles = Directory.GetFiles(GlobalData.PATH_AGENT_PROVIDE, "*.*", SearchOption.AllDirectories).ToList();
            var fileList = new List<DeviceImageFilesDto>();
            foreach (var path in allFiles)
            {
                FileInfo fileInfo = new FileInfo(path);
                // The test is an ordinal substring match on the whole directory path. A file in
                // any nested folder whose path contains one of these words, such as a folder named
                // SHAREDImages, is skipped as well.
                if (fileInfo.DirectoryName.Contains("ISOCreator") || fileInfo.DirectoryName.Contains("DROPZONE") || fileInfo.DirectoryName.Contains("SHARED")) continue;
                ImageType? imgType = null;
                // Reads an NTFS alternate data stream named welreTix_imageType attached to the
                // file; a missing stream or text that does not parse as ImageType leaves the value
                // null rather than failing.
                var additionalImgTypePath = path + ":welreTix_imageType";
                if (File.Exists(additionalImgTypePath) && System.Enum.TryParse<ImageType>(File.ReadAllText(additionalImgTypePath), out ImageType imgTypeValue)) imgType = imgTypeValue;
                BackupType? userBackup = null;
                // The user and driver backup kinds are read from their own named streams in the
                // same way, and each stays null when its stream is absent or does not parse.
                var additionalUserBackuPath = path + ":welreTix_userBackup";
                if (File.Exists(additionalUserBackuPath) && System.Enum.TryParse<BackupType>(File.ReadAllText(additionalUserBackuPath), out BackupType userBackupValue)) userBackup = userBackupValue;
                BackupType? driverBackup = null;
                var additionalDriverBackupPath = path + ":welreTix_driverBackup";
                if (File.Exists(additionalDriverBackupPath) && System.Enum.TryParse<BackupType>(File.ReadAllText(additionalDriverBackupPath), out BackupType driverBackupValue)) driverBackup = driverBackupValue;
                // Every entry is marked bootable with an empty hash. FilePath holds the containing
                // directory, so an entry is identified by FilePath together with FileName.
                fileList.Add(new DeviceImageFilesDto()
                {
                    DeviceId = GlobalData.DeviceId,
                    FileName = fileInfo.Name,
                    Bootable = true,
                    FileHash = "",
                    FilePath = fileInfo.DirectoryName,
                    FileExtention = fileInfo.Extension,
                    ImageType = imgType,
                    UserBackup = userBackup,
                    DriverBackup = driverBackup,
                    Size = fileInfo.Length
                });
            }

            if (fileList != null)
            {
                _logger.LogInformation("ALLFILES COUNT: " + fileList.Count);
                _logger.LogInformation("OLDFILES COUNT: " + oldImageFiles.Count);

                // A different count sends at once. Otherwise each new entry needs an old one with
                // the same name and directory and the same backup kinds, image type and size. For
                // example, with three files both times and one grown from 100 to 200 bytes, the
                // size check fails and the list is sent.
                if (fileList.Count != oldImageFiles.Count)
                {
                    forceChanges = true;
                }
                else
                {
                    foreach (var file in fileList)
                    {
                        // A renamed or moved file finds no match here, so it falls through and
                        // forces a send.
                        var oldFile = oldImageFiles.FirstOrDefault(x => x.FileName == file.FileName && x.FilePath == file.FilePath);
                        if (oldFile != null)
                        {
                            if (oldFile.UserBackup == file.UserBackup && oldFile.DriverBackup == file.DriverBackup && oldFile.ImageType == file.ImageType && oldFile.Size == file.Size) continue;
                        }
                        forceChanges = true;
                        break;
                    }
                }
            }
            if (forceChanges)
            {
                // do rest api call
                await GlobalData.hardwareRestClient.ReNewImageFiles(fileList);
                // The snapshot is replaced with the exact list just sent, so the next scan
                // compares against what the service now holds.
                oldImageFiles.Clear();
                oldImageFiles.AddRange(fileList);
            }
        }

        /// <summary>
        /// A caller can pass true to force a send; otherwise the list is sent only when the
        /// subfolder set changed since the last report.
        /// </summary>
        private async Task SetActualFolders(bool forceChanges = false)
        {
            var allFolders = Directory.GetDirectories(GlobalData.PATH_AGENT_PROVIDE, "*", SearchOption.AllDirectories).ToList();
            if (allFolders != null)
            {
                // Equal counts are not enough: every current path must also appear in the
                // snapshot. Renaming one folder keeps the count at four, but the new path is not
                // found, so a send is forced.
                if (allFolders.Count != oldImageFolders.Count)
                {
                    forceChanges = true;
                }
                else
                {
                    foreach (var folder in allFolders)
                    {
                        if (oldImageFolders.FirstOrDefault(x => x == folder) == null)
                        {
                            forceChanges = true;
                            break;
                        }

                    }
                }
            }

            if (forceChanges)
            {
                // The list always begins with an entry for the provide folder itself under a fixed
                // name, followed by one entry per subfolder.
                List<DeviceImageFilesFolderDto> folderList = new List<DeviceImageFilesFolderDto> {
                    new DeviceImageFilesFolderDto()
                    {
                        DeviceId = GlobalData.DeviceId,
                        FolderName = "WELRETIX_gateway_files",
                        FolderPath = GlobalData.PATH_AGENT_PROVIDE
                    }
                }; ;

                foreach (var folder in allFolders)
                {
                    // Matching on the full path leaves out the tool folder and every folder
                    // beneath it. The snapshot still stores the unfiltered list, so later
                    // comparisons use the same raw listing.
                    if (folder.Contains("ISOCreator")) continue;
                    DirectoryInfo directoryInfo = new DirectoryInfo(folder);
                    folderList.Add(new DeviceImageFilesFolderDto()
                    {
                        DeviceId = GlobalData.DeviceId,
                        FolderName = directoryInfo.Name,
                        FolderPath = directoryInfo.FullName
                    });
                    _logger.LogDebug($"GatewayFolder > {folder}");
                }

                // Folders go out through GlobalData.Connection, while files use
                // GlobalData.hardwareRestClient.
                await GlobalData.Connection.ReNewGatewayFolders(folderList);
                oldImageFolders.Clear();
                oldImageFolders.AddRange(allFolders);
            }
        }

        /// <summary>
        /// Downloads the tool archive for the current environment into the provide folder, extracts
        /// it over the extraction folder, then deletes the archive. Failures are logged, not
        /// thrown.
        /// </summary>
        private static async Task DownloadAndExtractZipFile()
        {
            if (DownloadAndExtractZipFileIsRunning) return;
            DownloadAndExtractZipFileIsRunning = true;
            string downloadUrl = "";
            // Local and Test share one source. An environment value with no case here leaves the
            // address empty.
            switch (GlobalData.CurrentEnviroment)
            {
                case EnviromentState.Local:
                case EnviromentState.Test:
                    downloadUrl = "https://update.test-env.example/ISOCreator.zip";
                    break;
                case EnviromentState.Preview:
                    downloadUrl = "https://updates-preview.example/ISOCreator.zip";
                    break;
                case EnviromentState.Productiv:
                    downloadUrl = "https://updates.example/ISOCreator.zip";
                    break;
            }

            string isoCreatorLocalPath = Path.Combine(GlobalData.PATH_AGENT_PROVIDE, "ISOCreator.zip");
            string isoCreatorExtractionFolder = GlobalData.PATH_AGENT_DEPLOYMENTS_ISOCREATOR;

            // The timeout is 2 × 3600 = 7200 seconds, which leaves room for a large archive on a
            // slow link.
            using var client = new HttpClient
            {
                Timeout = TimeSpan.FromSeconds(2 * 3600)
            };
            try
            {
                //Download ISOCreator
                GlobalData.logger.LogInformation("ISOCreator Download Started!");
                // ResponseHeadersRead returns once the headers arrive, so the body is streamed to
                // disk instead of first being held in memory whole.
                using (var response = await client.GetAsync(downloadUrl, HttpCompletionOption.ResponseHeadersRead))
                {
                    response.EnsureSuccessStatusCode();
                    using (var contentStream = await response.Content.ReadAsStreamAsync())
                    using (var fileStream = new FileStream(isoCreatorLocalPath, FileMode.Create, FileAccess.Write, FileShare.None, 8192, true))
                    {
                        await contentStream.CopyToAsync(fileStream);
                    }
                }
                //Extract ISOCreator
                if (File.Exists(isoCreatorLocalPath))
                {
                    GlobalData.logger.LogInformation("ISOCreator Downloaded!");
                    // Passing true overwrites files that are already there; files the archive does
                    // not contain are left in place.
                    ZipFile.ExtractToDirectory(isoCreatorLocalPath, isoCreatorExtractionFolder, true);
                    // The archive is deleted only after extraction succeeds. If extraction throws,
                    // the zip stays in the provide folder and the error is logged.
                    File.Delete(isoCreatorLocalPath);
                }
            }
            catch (Exception ex)
            {
                GlobalData.logger.LogError("DownloadAndExtractZipFile: " + ex);
            }
            finally { DownloadAndExtractZipFileIsRunning = false; }
        }

        /// <summary>
        /// Returns false if the galriNor folder is missing or any write, copy or download fails; the
        /// assignment JSON is written first, so it may be updated even when the MSI step then
        /// fails.
        /// </summary>
        static async Task<bool> UpdateAgentMsiFiles(string assignmentJson)
        {
            // A package already present in the deployments folder is copied in and wins over a
            // download, which happens only when that local file is missing.
            string agentMsiSource = System.IO.Path.Combine(GlobalData.PATH_AGENT_DEPLOYMENTS, "welreTix.agent_Package_x64.msi");
            string agentLocalPath = System.IO.Path.Combine(GlobalData.PATH_AGENT_DEPLOYMENTS_ISOCREATOR, "galriNor", "welreTix.agent_Package_x64.msi");
            string assignmentJsonPath = System.IO.Path.Combine(GlobalData.PATH_AGENT_DEPLOYMENTS_ISOCREATOR, "galriNor", "SC_Assignments.json");
            string agentDownloadUrl = String.Empty;



            if (!Directory.Exists(Path.Combine(GlobalData.PATH_AGENT_DEPLOYMENTS_ISOCREATOR, "galriNor")))
            {
                GlobalData.logger.LogError(Path.Combine(GlobalData.PATH_AGENT_DEPLOYMENTS_ISOCREATOR, "galriNor") + " does not exist!");
                return false;
            }
            try
            {
                //copy AssignmentJson
                File.WriteAllText(assignmentJsonPath, assignmentJson);
            }
            catch (Exception ex)
            {
                GlobalData.logger.LogError("WriteAssignmentJson: " + ex);
                return false;
            }
            if (File.Exists(agentMsiSource))
            {
                try
                {
                    File.Copy(agentMsiSource, agentLocalPath, true);
                }
                catch (Exception ex)
                {
                    GlobalData.logger.LogError("CopyLocalMsiAssignmentJson: " + ex);
                    return false;
                }
            }
            else
            {
                // The download address follows the same environment mapping as the tool archive.
                switch (GlobalData.CurrentEnviroment)
                {
                    case EnviromentState.Local:
                    case EnviromentState.Test:
                        agentDownloadUrl = "https://update.test-env.example/welreTix.agent_Package_x64.msi";
                        break;
                    case EnviromentState.Preview:
                        agentDownloadUrl = "https://updates-preview.example/welreTix.agent_Package_x64.msi";
                        break;
                    case EnviromentState.Productiv:
                        agentDownloadUrl = "https://updates.example/welreTix.agent_Package_x64.msi";
                        break;
                }
                //Download Agent

                using var agent_Httpclient = new HttpClient
                {
                    Timeout = TimeSpan.FromSeconds(600)

                };
                try
                {
                    // Without a completion option, GetAsync buffers the whole package in memory
                    // before returning, and it must do so within the 600-second timeout.
                    using (var response = await agent_Httpclient.GetAsync(agentDownloadUrl))
                    {
                        GlobalData.logger.LogInformation("Agent MSI Download Started!");
                        response.EnsureSuccessStatusCode();
                        using (var contentStream = await response.Content.ReadAsStreamAsync())
                        using (var fileStream = new FileStream(agentLocalPath, FileMode.Create, FileAccess.Write, FileShare.None, 8192, true))
                        {
                            await contentStream.CopyToAsync(fileStream);
                        }
                    }
                }
                catch (Exception ex)
                {
                    GlobalData.logger.LogError("DownloadUpdateAgentMsiFiles: " + ex);
                    return false;
                }
            }

            // Reaching this point means the JSON was written and the package was either copied or
            // downloaded.
            return true;
        }

        /// <summary>
        /// Takes at most one ISO from the drop folder per call. It mounts the image, copies
        /// everything to a folder named after it, dismounts it and deletes it. Each failure is
        /// logged and ends the call early, and the guard flag is always reset.
        /// </summary>
        private async Task CheckAndExtractIsoAsync(string dropzone, string targetzone)
        {
            // Exchange stores 1 and returns the old value, so a result of 1 means another check
            // already holds the flag.
            if (Interlocked.Exchange(ref _checkingDropzone, 1) == 1)
            {
                _logger.LogInformation("Dropzone-Check läuft bereits, überspringe diesen Tick.");
                return;
            }
            try
            {
                if (!Directory.Exists(dropzone))
                {
                    _logger.LogInformation("Ordner existiert nicht: " + dropzone);
                    Directory.CreateDirectory(dropzone);
                    _logger.LogInformation("Ordner wurde erstellt: " + dropzone);
                }

                if (!Directory.Exists(targetzone))
                {
                    _logger.LogInformation("Ordner existiert nicht: " + targetzone);
                    Directory.CreateDirectory(targetzone);
                    _logger.LogInformation("Ordner wurde erstellt: " + targetzone);
                }

                // Only the first top-level ISO is handled; any others stay in the drop folder for
                // later calls.
                var isoFile = Directory
                               .GetFiles(dropzone, "*.iso", SearchOption.TopDirectoryOnly)
                               .FirstOrDefault();

                if (isoFile is null)
                {
                    _logger.LogInformation("Keine ISO-Datei gefunden im Ordner: " + dropzone);
                    return;
                }

                _logger.LogInformation("ISO gefunden: " + isoFile);
                // For a drop file named win11.iso, the target becomes targetzone\win11.
                var targetPath = Path.Combine(targetzone, Path.GetFileNameWithoutExtension(isoFile));

                // 2) Prüfen ob bereits entpackt
                if (Directory.Exists(targetPath) && Directory.EnumerateFileSystemEntries(targetPath).Any())
                {
                    _logger.LogInformation("ISO bereits entpackt: " + targetPath);
                    return;
                }

                // The target is created before mounting. A mount failure therefore leaves an empty
                // folder, which the non-empty check above does not treat as already unpacked, so a
                // later call retries.
                Directory.CreateDirectory(targetPath);

                var mounted = await RunPowerShellAsync($"Mount-DiskImage -ImagePath {ToPowerShellLiteral(isoFile)}");
                if (!mounted)
                {
                    _logger.LogError("Mount-DiskImage fehlgeschlagen.");
                    return;
                }

                var driveLetter = await GetMountedDriveLetterAsync(isoFile);
                if (string.IsNullOrWhiteSpace(driveLetter))
                {
                    _logger.LogError("DriveLetter konnte nicht ermittelt werden.");
                    // The image is dismounted so a failed lookup does not leave it attached, and
                    // the ISO is kept for another try.
                    await RunPowerShellAsync($"Dismount-DiskImage -ImagePath {ToPowerShellLiteral(isoFile)}");
                    return;
                }

                // A lookup result of E becomes the root path E:\.
                var mountedRoot = driveLetter + @":\";
                _logger.LogInformation("Starte Kopiervorgang von " + mountedRoot);

                // Copy errors are logged inside CopyDirectoryAsync and rethrown; on failure the
                // image is dismounted, the partial folder removed and the ISO kept.
                try
                {
                    await CopyDirectoryAsync(mountedRoot, targetPath);
                }
                catch (Exception copyEx)
                {
                    _logger.LogError("Kopiervorgang fehlgeschlagen: " + copyEx.Message);
                    await RunPowerShellAsync($"Dismount-DiskImage -ImagePath {ToPowerShellLiteral(isoFile)}");
                    try { Directory.Delete(targetPath, true); }
                    catch (Exception deleteEx) { _logger.LogError("Ordner konnte nicht gelöscht werden: " + deleteEx.Message); }
                    return;
                }
                _logger.LogInformation("ISO erfolgreich entpackt nach: " + targetPath);

                // The ISO is deleted only after a successful dismount. If dismounting fails, the
                // ISO stays, but its now non-empty target folder makes later calls skip it as
                // already unpacked.
                var dismounted = await RunPowerShellAsync($"Dismount-DiskImage -ImagePath {ToPowerShellLiteral(isoFile)}");
                if (!dismounted)
                {
                    _logger.LogError("ISO konnte nicht unmounted werden: " + isoFile);
                    return;
                }
                _logger.LogInformation("ISO erfolgreich unmounted.");
                try
                {
                    System.IO.File.Delete(isoFile);
                    _logger.LogInformation("File Deleted");
                }
                catch (Exception fileDeleteEx)
                {
                    _logger.LogError("File Delete Fehler: " + fileDeleteEx.Message);
                }
            }
            catch (Exception ex)
            {
                // Anything not handled in a step above is logged by message only, and the finally
                // block still releases the flag.
                _logger.LogError("Unerwarteter Fehler: " + ex.Message);
            }
            finally
            {
                // release the lock
                Interlocked.Exchange(ref _checkingDropzone, 0);
            }
        }

        /// <summary>
        /// Wraps a value in single quotes so PowerShell reads it literally. Each straight or
        /// typographic single quote is doubled because PowerShell accepts all of them as quote
        /// characters. For example, it's.iso becomes 'it''s.iso', and null becomes ''.
        /// </summary>
        private static string ToPowerShellLiteral(string value)
        {
            var escaped = Regex.Replace(value ?? string.Empty, "['\u2018\u2019\u201A\u201B]", "$0$0");
            return "'" + escaped + "'";
        }

        /// <summary>
        /// -EncodedCommand expects Base64 of the UTF-16LE bytes of the script, which
        /// Encoding.Unicode produces; the command then needs no quoting on the command line.
        /// </summary>
        private static string EncodePowerShellCommand(string command)
        {
            return Convert.ToBase64String(Encoding.Unicode.GetBytes(command ?? string.Empty));
        }

        /// <summary>
        /// Reports success only for exit code 0; standard output is read and discarded. A start
        /// failure, such as PowerShell not being found, is caught and returns false.
        /// </summary>
        private async Task<bool> RunPowerShellAsync(string command)
        {
            try
            {
                var psi = new ProcessStartInfo
                {
                    FileName = "powershell",
                    Arguments = $"-NoProfile -ExecutionPolicy Bypass -EncodedCommand {EncodePowerShellCommand(command)}",
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    UseShellExecute = false,
                    CreateNoWindow = true
                };

                using var process = new Process { StartInfo = psi };

                process.Start();
                // Both streams are read before waiting for exit, so a child that fills one
                // redirected pipe cannot block while this side waits.
                Task<string> stdOutTask = process.StandardOutput.ReadToEndAsync();
                Task<string> stdErrTask = process.StandardError.ReadToEndAsync();
                await process.WaitForExitAsync(default);
                var error = (await stdErrTask).Trim();
                await stdOutTask;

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
        /// Returns the trimmed output of a PowerShell query for the mounted image's drive letter,
        /// such as E, or null on a nonzero exit, blank output or an exception.
        /// </summary>
        private async Task<string> GetMountedDriveLetterAsync(string isoPath)
        {
            try
            {
                var psi = new ProcessStartInfo
                {
                    FileName = "powershell",
                    Arguments = $"-NoProfile -EncodedCommand {EncodePowerShellCommand($"(Get-DiskImage -ImagePath {ToPowerShellLiteral(isoPath)} | Get-Volume).DriveLetter")}",
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    UseShellExecute = false,
                    CreateNoWindow = true
                };

                using var process = new Process { StartInfo = psi };

                process.Start();
                Task<string> stdOutTask = process.StandardOutput.ReadToEndAsync();
                Task<string> stdErrTask = process.StandardError.ReadToEndAsync();
                await process.WaitForExitAsync(default);
                var output = (await stdOutTask).Trim();
                var error = (await stdErrTask).Trim();

                if (process.ExitCode != 0)
                {
                    _logger.LogError("DriveLetter Fehler: " + error);
                    return null;
                }

                return string.IsNullOrWhiteSpace(output) ? null : output;
            }
            catch (Exception ex)
            {
                _logger.LogError("DriveLetter Exception: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Recreates every directory first, so empty folders on the image also appear in the
        /// target, then copies files one at a time in enumeration order.
        /// </summary>
        private async Task CopyDirectoryAsync(string sourceRoot, string destinationRoot)
        {
            try
            {
                // Create all directory structure first
                foreach (var dir in Directory.EnumerateDirectories(sourceRoot, "*", SearchOption.AllDirectories))
                {
                    // Relative paths keep the layout: with source E:\ and directory
                    // E:\sources\boot, the result is sources\boot under the destination.
                    var relative = Path.GetRelativePath(sourceRoot, dir);
                    Directory.CreateDirectory(Path.Combine(destinationRoot, relative));
                }

                // Copy files asynchronously with buffered streams
                foreach (var file in Directory.EnumerateFiles(sourceRoot, "*", SearchOption.AllDirectories))
                {
                    var relative = Path.GetRelativePath(sourceRoot, file);
                    var destFile = Path.Combine(destinationRoot, relative);

                    // The parent is created again for each file, so a file still lands correctly
                    // if the first pass missed its folder.
                    Directory.CreateDirectory(Path.GetDirectoryName(destFile));

                    await CopyFileAsync(file, destFile);
                }
            }
            catch (Exception ex)
            {
                // The first failure stops the remaining copy and is rethrown, so the caller can
                // tell a partial copy from a complete one.
                _logger.LogError("CopyDirectory Fehler: " + ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Copies one file with 1 MiB buffers. FileMode.Create overwrites an existing destination
        /// file, and FileShare.None keeps it locked until the copy finishes.
        /// </summary>
        private async Task CopyFileAsync(string sourceFile, string destFile)
        {
            try
            {
                // 1 MiB buffers with sequential-scan hints suit large image contents; a failed
                // file is logged and the error is rethrown to the caller.
                await using var source = new FileStream(
                    sourceFile,
                    FileMode.Open,
                    FileAccess.Read,
                    FileShare.Read,
                    bufferSize: 1024 * 1024,
                    options: FileOptions.Asynchronous | FileOptions.SequentialScan
                );

                await using var dest = new FileStream(
                    destFile,
                    FileMode.Create,
                    FileAccess.Write,
                    FileShare.None,
                    bufferSize: 1024 * 1024,
                    options: FileOptions.Asynchronous | FileOptions.SequentialScan
                );

                await source.CopyToAsync(dest);
            }
            catch (Exception ex)
            {
                _logger.LogError("CopyFile Fehler: " + ex.Message);
                throw;
            }
        }
    }
}

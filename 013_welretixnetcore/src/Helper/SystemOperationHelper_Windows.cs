using welreTix.netcore.Controller.RustDeskController.Helper;
using welreTix.netcore.GlobalResources;
using welreTix.netcore.Interfaces;
using Microsoft.Extensions.Logging;
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace welreTix.netcore.Helper
{
    /// <summary>
    /// Provides Windows-specific system operations used by the welreTix agent.
    /// </summary>
    /// <remarks>
    /// This class encapsulates external PowerShell commands and filesystem operations
    /// that are required for environment preparation, ISO handling and maintenance tasks.
    /// </remarks>
    public sealed class SystemOperationHelper_Windows : ISystemOperationHelper
    {
        /// <summary>
        /// One 1 MiB (1,048,576-byte) buffer size is used for both file streams and for CopyToAsync
        /// in CopyFileAsync.
        /// </summary>
        private const int FileCopyBufferSize = 1024 * 1024;

        private readonly ILogger<SystemOperationHelper_Windows> _logger;
        private readonly IGlobalResourceProvider _globalResourceProvider;
        private readonly FileDownloader _downloader;

        /// <summary>
        /// Initializes a new instance of the <see cref="SystemOperationHelper_Windows"/> class.
        /// </summary>
        /// <param name="logger">
        /// The logger used to write structured operational logs.
        /// </param>
        /// <param name="globalResourceProvider">
        /// The provider used to resolve external runtime resources.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// Thrown when <paramref name="logger"/> or <paramref name="globalResourceProvider"/> is <see langword="null"/>.
        /// </exception>
        public SystemOperationHelper_Windows(
            ILogger<SystemOperationHelper_Windows> logger,
            IGlobalResourceProvider globalResourceProvider)
        {
            // Both dependencies are required, so a missing registration fails at construction time
            // and not at first use.
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _globalResourceProvider = globalResourceProvider ?? throw new ArgumentNullException(nameof(globalResourceProvider));
        }

        /// <summary>
        /// Executes a PowerShell command and waits for its completion.
        /// </summary>
        /// <param name="command">
        /// The PowerShell command to execute.
        /// </param>
        /// <param name="cancellationToken">
        /// A token used to cancel command execution.
        /// </param>
        /// <returns>
        /// <see langword="true"/> when the command finished successfully;
        /// otherwise, <see langword="false"/>.
        /// </returns>
        /// <exception cref="OperationCanceledException">
        /// Thrown when the operation is canceled through <paramref name="cancellationToken"/>.
        /// </exception>
        public async Task<bool> RunPowerShellAsync(
            string command,
            CancellationToken cancellationToken = default)
        {
            // An empty or whitespace command never starts a process and simply reports failure.
            if (string.IsNullOrWhiteSpace(command))
            {
                _logger.LogWarning("PowerShell execution was skipped because the command is empty.");
                return false;
            }

            try
            {
                _logger.LogDebug("Starting PowerShell command execution.");

                // -NoProfile keeps the user's profile scripts out of the run, and Bypass lets the
                // command run under any local execution policy. The command is placed inside
                // double quotes as given.
                var startInfo = new ProcessStartInfo
                {
                    FileName = "powershell",
                    Arguments = $"-NoProfile -ExecutionPolicy Bypass -Command \"{command}\"",
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    UseShellExecute = false,
                    CreateNoWindow = true
                };

                // Disposing the Process releases its handle and redirected pipes on every path out
                // of the method.
                using var process = new Process
                {
                    StartInfo = startInfo
                };

                if (!process.Start())
                {
                    _logger.LogError("PowerShell process could not be started.");
                    return false;
                }

                // Both streams are read before waiting for exit. If one redirected pipe filled up
                // while nobody read it, the child would block on write and WaitForExitAsync would
                // never complete.
                var standardOutputTask = process.StandardOutput.ReadToEndAsync(cancellationToken);
                var standardErrorTask = process.StandardError.ReadToEndAsync(cancellationToken);

                await process.WaitForExitAsync(cancellationToken);

                // Awaiting the reads after exit collects whatever the process wrote last.
                var output = (await standardOutputTask).Trim();
                var error = (await standardErrorTask).Trim();

                // Only the exit code decides success. Output on stderr alone with exit code 0
                // still counts as success.
                if (process.ExitCode != 0)
                {
                    _logger.LogError(
                        "PowerShell command failed. ExitCode: {ExitCode}. Error: {Error}",
                        process.ExitCode,
                        error);
                    return false;
                }

                // Only the output length is logged, never its content.
                _logger.LogDebug(
                    "PowerShell command completed successfully. OutputLength: {OutputLength}.",
                    output.Length);

                return true;
            }
            catch (OperationCanceledException)
            {
                // Cancellation is rethrown so callers can tell it apart from failure. Every other
                // exception is logged and turned into false.
                _logger.LogWarning("PowerShell command execution was canceled.");
                throw;
            }
            catch (Exception exception)
            {
                _logger.LogError(
                    exception,
                    "An unexpected error occurred while executing a PowerShell command.");
                return false;
            }
        }

        /// <summary>
        /// Executes a PowerShell command based on a <see cref="GlobalCommandShellCommand"/> and waits for its completion.
        /// </summary>
        /// <param name="commandEnum">
        /// The PowerShell command to execute represented by the enum value.
        /// </param>
        /// <param name="isoFile">
        /// The ISO file to be used in the command.
        /// </param>
        /// <param name="cancellationToken">
        /// A token used to cancel command execution.
        /// </param>
        /// <returns>
        /// <see langword="true"/> when the command finished successfully;
        /// otherwise, <see langword="false"/>.
        /// </returns>
        /// <exception cref="OperationCanceledException">
        /// Thrown when the operation is canceled through <paramref name="cancellationToken"/>.
        /// </exception>
        public async Task<bool> RunPowerShellAsync(
            GlobalCommandShellCommand commandEnum,
            string isoFile,
            CancellationToken cancellationToken = default)
        {
            // An enum value without a mapping yields an empty command, which the check below turns
            // into false.
            string command = GetGlobalCommandShellCommand(commandEnum, isoFile);

            if (string.IsNullOrWhiteSpace(command))
            {
                _logger.LogWarning("PowerShell execution was skipped because the command is empty.");
                return false;
            }

            try
            {
                _logger.LogDebug("Starting PowerShell command execution.");

                var startInfo = new ProcessStartInfo
                {
                    FileName = "powershell",
                    Arguments = $"-NoProfile -ExecutionPolicy Bypass -Command \"{command}\"",
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    UseShellExecute = false,
                    CreateNoWindow = true
                };

                using var process = new Process
                {
                    StartInfo = startInfo
                };

                if (!process.Start())
                {
                    _logger.LogError("PowerShell process could not be started.");
                    return false;
                }

                // Both reads start before the wait so that neither pipe can fill up and block the
                // child process.
                var standardOutputTask = process.StandardOutput.ReadToEndAsync(cancellationToken);
                var standardErrorTask = process.StandardError.ReadToEndAsync(cancellationToken);

                await process.WaitForExitAsync(cancellationToken);

                var output = (await standardOutputTask).Trim();
                var error = (await standardErrorTask).Trim();

                // A non-zero exit code, for example when the image path does not exist, is
                // reported as false with stderr logged.
                if (process.ExitCode != 0)
                {
                    _logger.LogError(
                        "PowerShell command failed. ExitCode: {ExitCode}. Error: {Error}",
                        process.ExitCode,
                        error);
                    return false;
                }

                _logger.LogDebug(
                    "PowerShell command completed successfully. OutputLength: {OutputLength}.",
                    output.Length);

                return true;
            }
            catch (OperationCanceledException)
            {
                // Cancellation propagates, while any other exception is reported as false.
                _logger.LogWarning("PowerShell command execution was canceled.");
                throw;
            }
            catch (Exception exception)
            {
                _logger.LogError(
                    exception,
                    "An unexpected error occurred while executing a PowerShell command.");
                return false;
            }
        }


        /// <summary>
        /// Resolves the drive letter of a mounted ISO image.
        /// </summary>
        /// <param name="isoPath">
        /// The path of the mounted ISO image.
        /// </param>
        /// <param name="cancellationToken">
        /// A token used to cancel the lookup.
        /// </param>
        /// <returns>
        /// The drive letter of the mounted image; otherwise, <see langword="null"/>.
        /// </returns>
        /// <exception cref="OperationCanceledException">
        /// Thrown when the operation is canceled through <paramref name="cancellationToken"/>.
        /// </exception>
        public async Task<string?> GetMountedDriveLetterAsync(
            string isoPath,
            CancellationToken cancellationToken = default)
        {
            // Unlike the copy methods, this lookup returns null for bad input instead of throwing.
            if (string.IsNullOrWhiteSpace(isoPath))
            {
                _logger.LogWarning("Drive letter lookup was skipped because the ISO path is empty.");
                return null;
            }

            try
            {
                // The path goes into a single-quoted PowerShell literal, so each ' is doubled. For
                // example, C:\a'b.iso becomes C:\a''b.iso.
                var escapedIsoPath = isoPath.Replace("'", "''", StringComparison.Ordinal);

                _logger.LogDebug(
                    "Resolving mounted drive letter for ISO path '{IsoPath}'.",
                    isoPath);

                // This call runs without -ExecutionPolicy Bypass, unlike RunPowerShellAsync.
                var startInfo = new ProcessStartInfo
                {
                    FileName = "powershell",
                    Arguments =
                        $"-NoProfile -Command \"(Get-DiskImage -ImagePath '{escapedIsoPath}' | Get-Volume).DriveLetter\"",
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    UseShellExecute = false,
                    CreateNoWindow = true
                };

                using var process = new Process
                {
                    StartInfo = startInfo
                };

                if (!process.Start())
                {
                    _logger.LogError(
                        "PowerShell process could not be started while resolving drive letter for ISO path '{IsoPath}'.",
                        isoPath);
                    return null;
                }

                // Both streams are read concurrently for the same reason as in RunPowerShellAsync.
                var standardOutputTask = process.StandardOutput.ReadToEndAsync(cancellationToken);
                var standardErrorTask = process.StandardError.ReadToEndAsync(cancellationToken);

                await process.WaitForExitAsync(cancellationToken);

                var output = (await standardOutputTask).Trim();
                var error = (await standardErrorTask).Trim();

                if (process.ExitCode != 0)
                {
                    _logger.LogError(
                        "Drive letter lookup failed for ISO path '{IsoPath}'. ExitCode: {ExitCode}. Error: {Error}",
                        isoPath,
                        process.ExitCode,
                        error);
                    return null;
                }

                // Exit code 0 with empty output happens when the image has no volume with a
                // letter, for example when it is not mounted.
                if (string.IsNullOrWhiteSpace(output))
                {
                    _logger.LogWarning(
                        "No mounted drive letter was returned for ISO path '{IsoPath}'.",
                        isoPath);
                    return null;
                }

                _logger.LogInformation(
                    "Resolved mounted drive letter '{DriveLetter}' for ISO path '{IsoPath}'.",
                    output,
                    isoPath);

                // The trimmed output is returned unchanged. Get-Volume prints DriveLetter as a
                // single character, so there is no colon or backslash, such as "E".
                return output;
            }
            catch (OperationCanceledException)
            {
                _logger.LogWarning(
                    "Drive letter lookup was canceled for ISO path '{IsoPath}'.",
                    isoPath);
                throw;
            }
            catch (Exception exception)
            {
                _logger.LogError(
                    exception,
                    "An unexpected error occurred while resolving the mounted drive letter for ISO path '{IsoPath}'.",
                    isoPath);
                return null;
            }
        }

        /// <summary>
        /// Copies the complete content of a source directory to a destination directory.
        /// </summary>
        /// <param name="sourceRoot">
        /// The source directory whose subdirectories and files should be copied.
        /// </param>
        /// <param name="destinationRoot">
        /// The destination directory receiving the copied content.
        /// </param>
        /// <param name="cancellationToken">
        /// A token used to cancel the copy operation.
        /// </param>
        /// <exception cref="ArgumentException">
        /// Thrown when <paramref name="sourceRoot"/> or <paramref name="destinationRoot"/> is null, empty or whitespace.
        /// </exception>
        /// <exception cref="DirectoryNotFoundException">
        /// Thrown when the source directory does not exist.
        /// </exception>
        /// <exception cref="OperationCanceledException">
        /// Thrown when the operation is canceled through <paramref name="cancellationToken"/>.
        /// </exception>
        /// <remarks>Used for copying iso file content in local folder.</remarks>
        public async Task CopyDirectoryAsync(
            string sourceRoot,
            string destinationRoot,
            CancellationToken cancellationToken = default)
        {
            // Argument checks run outside the try block, so these exceptions reach the caller
            // without being logged here.
            if (string.IsNullOrWhiteSpace(sourceRoot))
            {
                throw new ArgumentException("Source directory path must not be empty.", nameof(sourceRoot));
            }

            if (string.IsNullOrWhiteSpace(destinationRoot))
            {
                throw new ArgumentException("Destination directory path must not be empty.", nameof(destinationRoot));
            }

            if (!Directory.Exists(sourceRoot))
            {
                throw new DirectoryNotFoundException($"Source directory '{sourceRoot}' does not exist.");
            }

            try
            {
                _logger.LogInformation(
                    "Starting recursive directory copy from '{SourceRoot}' to '{DestinationRoot}'.",
                    sourceRoot,
                    destinationRoot);

                // The destination root is created even when the source is empty.
                EnsureDirectoryExists(destinationRoot);

                // Directories are created first, so empty source folders also appear in the
                // destination.
                foreach (var sourceDirectory in Directory.EnumerateDirectories(sourceRoot, "*", SearchOption.AllDirectories))
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    var relativePath = Path.GetRelativePath(sourceRoot, sourceDirectory);
                    var destinationDirectory = Path.Combine(destinationRoot, relativePath);

                    Directory.CreateDirectory(destinationDirectory);
                }

                // Files are copied one at a time, in enumeration order. Existing destination files
                // are overwritten because CopyFileAsync opens them with FileMode.Create.
                foreach (var sourceFile in Directory.EnumerateFiles(sourceRoot, "*", SearchOption.AllDirectories))
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    var relativePath = Path.GetRelativePath(sourceRoot, sourceFile);
                    var destinationFile = Path.Combine(destinationRoot, relativePath);
                    var destinationDirectory = Path.GetDirectoryName(destinationFile);

                    // GetDirectoryName returns null for a root path, so CreateDirectory is only
                    // called with a real directory.
                    if (!string.IsNullOrWhiteSpace(destinationDirectory))
                    {
                        Directory.CreateDirectory(destinationDirectory);
                    }

                    await CopyFileAsync(sourceFile, destinationFile, cancellationToken);
                }

                _logger.LogInformation(
                    "Recursive directory copy completed from '{SourceRoot}' to '{DestinationRoot}'.",
                    sourceRoot,
                    destinationRoot);
            }
            catch (OperationCanceledException)
            {
                _logger.LogWarning(
                    "Recursive directory copy was canceled from '{SourceRoot}' to '{DestinationRoot}'.",
                    sourceRoot,
                    destinationRoot);
                throw;
            }
            catch (Exception exception)
            {
                _logger.LogError(
                    exception,
                    "Recursive directory copy failed from '{SourceRoot}' to '{DestinationRoot}'.",
                    sourceRoot,
                    destinationRoot);
                // Files already copied stay in place after a failure. The exception is logged and
                // then rethrown.
                throw;
            }
        }

        /// <summary>
        /// Copies a single file to a destination path.
        /// </summary>
        /// <param name="sourceFile">
        /// The source file path.
        /// </param>
        /// <param name="destinationFile">
        /// The destination file path.
        /// </param>
        /// <param name="cancellationToken">
        /// A token used to cancel the copy operation.
        /// </param>
        /// <exception cref="ArgumentException">
        /// Thrown when <paramref name="sourceFile"/> or <paramref name="destinationFile"/> is null, empty or whitespace.
        /// </exception>
        /// <exception cref="FileNotFoundException">
        /// Thrown when the source file does not exist.
        /// </exception>
        /// <exception cref="OperationCanceledException">
        /// Thrown when the operation is canceled through <paramref name="cancellationToken"/>.
        /// </exception>
        public async Task CopyFileAsync(
            string sourceFile,
            string destinationFile,
            CancellationToken cancellationToken = default)
        {
            if (string.IsNullOrWhiteSpace(sourceFile))
            {
                throw new ArgumentException("Source file path must not be empty.", nameof(sourceFile));
            }

            if (string.IsNullOrWhiteSpace(destinationFile))
            {
                throw new ArgumentException("Destination file path must not be empty.", nameof(destinationFile));
            }

            if (!File.Exists(sourceFile))
            {
                throw new FileNotFoundException($"Source file '{sourceFile}' does not exist.", sourceFile);
            }

            try
            {
                // The parent folder is created so that callers do not need to prepare the
                // destination tree.
                var destinationDirectory = Path.GetDirectoryName(destinationFile);
                if (!string.IsNullOrWhiteSpace(destinationDirectory))
                {
                    Directory.CreateDirectory(destinationDirectory);
                }

                _logger.LogDebug(
                    "Copying file from '{SourceFile}' to '{DestinationFile}'.",
                    sourceFile,
                    destinationFile);

                // FileShare.Read lets other readers keep the source open during the copy.
                await using var sourceStream = new FileStream(
                    sourceFile,
                    FileMode.Open,
                    FileAccess.Read,
                    FileShare.Read,
                    bufferSize: FileCopyBufferSize,
                    options: FileOptions.SequentialScan | FileOptions.Asynchronous);

                // FileMode.Create truncates an existing file. FileShare.None blocks other access
                // until the stream is disposed.
                await using var destinationStream = new FileStream(
                    destinationFile,
                    FileMode.Create,
                    FileAccess.Write,
                    FileShare.None,
                    bufferSize: FileCopyBufferSize,
                    options: FileOptions.SequentialScan | FileOptions.Asynchronous);

                await sourceStream.CopyToAsync(destinationStream, FileCopyBufferSize, cancellationToken);

                _logger.LogDebug(
                    "File copied successfully from '{SourceFile}' to '{DestinationFile}'.",
                    sourceFile,
                    destinationFile);
            }
            catch (OperationCanceledException)
            {
                _logger.LogWarning(
                    "File copy was canceled from '{SourceFile}' to '{DestinationFile}'.",
                    sourceFile,
                    destinationFile);
                throw;
            }
            catch (Exception exception)
            {
                _logger.LogError(
                    exception,
                    "File copy failed from '{SourceFile}' to '{DestinationFile}'.",
                    sourceFile,
                    destinationFile);
                throw;
            }
        }

        /// <summary>
        /// Updates the local Agent MSI package and the related assignment JSON file used by the VM.
        /// </summary>
        /// <param name="assignmentJson">
        /// The raw assignment JSON content that should be written next to the local VM package.
        /// </param>
        /// <returns>
        /// <see langword="true"/> when both files were updated successfully; otherwise, <see langword="false"/>.
        /// </returns>
        public async Task<bool> UpdateAgentMsiFiles(string assignmentJson)
        {
            // The cached MSI is used when it exists. The file under galriNor is the one that is always
            // written.
            var cacheMsiPath = Path.Combine(
                GlobalData.PATH_AGENT_DEPLOYMENTS,
                "welreTix.agent_Package_x64.msi");
            var agentLocalPath = Path.Combine(
                GlobalData.PATH_AGENT_DEPLOYMENTS_ISOCREATOR,
                "galriNor",
                "welreTix.agent_Package_x64.msi");
            var assignmentPath = Path.Combine(
                GlobalData.PATH_AGENT_DEPLOYMENTS_ISOCREATOR,
                "galriNor",
                "SC_Assignments.json");
            var downloadAgentMsiUrl = string.Empty;

            // The galriNor folder must already exist, because it is never created here.
            if (!Directory.Exists(Path.Combine(GlobalData.PATH_AGENT_DEPLOYMENTS_ISOCREATOR, "galriNor")))
            {
                GlobalData.logger.LogError(Path.Combine(GlobalData.PATH_AGENT_DEPLOYMENTS_ISOCREATOR, "galriNor") + " does not exist!");
                return false;
            }

            try
            {
                // The assignment JSON is written before the MSI step. If the MSI step then fails,
                // the new JSON stays on disk even though the method returns false.
                System.IO.File.WriteAllText(assignmentPath, assignmentJson);
            }
            catch (Exception ex)
            {
                GlobalData.logger.LogError("WriteAssignmentJson: " + ex?.ToString());
                return false;
            }

            // A cached MSI is preferred and overwrites the local copy, and no network access
            // happens in that case.
            if (System.IO.File.Exists(cacheMsiPath))
            {
                try
                {
                    System.IO.File.Copy(cacheMsiPath, agentLocalPath, true);
                }
                catch (Exception ex)
                {
                    GlobalData.logger.LogError("CopyLocalMsiAssignmentJson: " + ex?.ToString());
                    return false;
                }
            }
            else
            {
                // The URL comes from the resource provider, which currently always resolves to the
                // environment default.
                downloadAgentMsiUrl = await _globalResourceProvider.GetValueAsync(GlobalResourceKey.welreTixAgentPackagePath);
                // GetAsync buffers the whole response body by default, so the 600-second timeout
                // covers the full download and not just the headers.
                using var client = new HttpClient
                {
                    Timeout = TimeSpan.FromSeconds(600)
                };
                try
                {
                    using var response = await client.GetAsync(downloadAgentMsiUrl);
                    GlobalData.logger.LogInformation("Agent MSI Download Started!");
                    // A non-success status throws here and ends in the catch block, which returns
                    // false.
                    response.EnsureSuccessStatusCode();
                    await using var contentStream = await response.Content.ReadAsStreamAsync();
                    // This opens an asynchronous stream with an 8192-byte buffer. FileMode.Create
                    // replaces any earlier partial or old MSI.
                    await using var fileStream = new FileStream(
                        agentLocalPath,
                        FileMode.Create,
                        FileAccess.Write,
                        FileShare.None,
                        8192,
                        true);
                    await contentStream.CopyToAsync(fileStream);
                }
                catch (Exception ex)
                {
                    GlobalData.logger.LogError("DownloadUpdateAgentMsiFiles: " + ex?.ToString());
                    return false;
                }
            }

            return true;
        }

        private string GetGlobalCommandShellCommand(GlobalCommandShellCommand commandEnum, string isoFile)
        {
            // A null ISO path is treated as empty. Single quotes are doubled for the PowerShell
            // single-quoted literal.
            var escapedIsoFile = (isoFile ?? string.Empty).Replace("'", "''", StringComparison.Ordinal);

            switch (commandEnum)
            {
                case GlobalCommandShellCommand.Mount:
                    return $"Mount-DiskImage -ImagePath '{escapedIsoFile}'";

                case GlobalCommandShellCommand.Dismount:
                    return $"Dismount-DiskImage -ImagePath '{escapedIsoFile}'";
                default:
                    return "";
            }
        }

        /// <summary>
        /// CreateDirectory does nothing when the folder exists, so the Exists check only skips that
        /// call.
        /// </summary>
        private static void EnsureDirectoryExists(string path)
        {
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
        }

        /// <summary>
        /// Deletes a file while ignoring every error, including a missing file or a locked file.
        /// </summary>
        private static void TryDelete(string path)
        {
            try
            {
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
            }
            catch
            {
                // Intentionally ignored during best-effort cleanup.
            }
        }
    }
}

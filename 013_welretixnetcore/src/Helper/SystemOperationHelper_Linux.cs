/*
 * Runs shell commands through /bin/bash, finds the folder an ISO image is loop-mounted on, copies
 * single files and whole directory trees asynchronously, and stages an agent MSI beside an
 * assignment JSON. Each bash-based method starts the process with stdout and stderr redirected and
 * reads both while waiting for exit. A nonzero exit code or unexpected exception becomes false or
 * null, while cancellation is logged and rethrown. CopyDirectoryAsync builds the destination
 * folder tree first and then streams every file through CopyFileAsync, which uses the shared 1 MiB
 * buffer size. UpdateAgentMsiFiles writes the JSON first, then fills in the MSI from a local copy
 * or from an HTTP download whose URL comes from the resource provider.
 */
using welreTix.netcore.GlobalResources;
using welreTix.netcore.Interfaces;
using Microsoft.Extensions.Logging;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace welreTix.netcore.Helper
{
    /// <summary>
    /// The interface member names speak of PowerShell and drive letters, but on this class every
    /// command goes to /bin/bash, and the lookup returns a mount folder path.
    /// </summary>
    public sealed class SystemOperationHelper_Linux : ISystemOperationHelper
    {
        /// <summary>
        /// Used by every method except UpdateAgentMsiFiles, which logs through the static
        /// GlobalData.logger instead.
        /// </summary>
        private readonly ILogger<SystemOperationHelper_Linux> _logger;
        /// <summary>
        /// Read only in UpdateAgentMsiFiles, to get the agent package download URL when no local
        /// MSI exists.
        /// </summary>
        private readonly IGlobalResourceProvider _globalResourceProvider;
        /// <summary>
        /// 1024 * 1024 = 1,048,576 bytes, used both as the FileStream buffer size and as the
        /// CopyToAsync chunk size.
        /// </summary>
        private const int FileCopyBufferSize = 1024 * 1024;

        public SystemOperationHelper_Linux(ILogger<SystemOperationHelper_Linux> logger,
                                            IGlobalResourceProvider globalResourceProvider)
        {
            // Both dependencies are checked at construction, so no method has to guard against a
            // null logger or provider later.
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _globalResourceProvider = globalResourceProvider ?? throw new ArgumentNullException(nameof(globalResourceProvider));
        }
        /// <summary>
        /// Returns true only when bash starts and exits with code 0. The command text is run by
        /// bash as a script, so pipes, variables and substitutions in it take effect. Stdout is
        /// read but only its length is logged.
        /// </summary>
        public async Task<bool> RunPowerShellAsync(string command, CancellationToken cancellationToken = default)
        {
            // Null, "" and whitespace-only commands all return false without starting a process.
            if (string.IsNullOrWhiteSpace(command))
            {
                _logger.LogWarning("bash execution was skipped because the command is empty.");
                return false;
            }

            try
            {
                _logger.LogDebug("Starting bash command execution.");

                // ArgumentList hands "-c" and the command to bash as two separate argv entries, so
                // the whole command string reaches bash as one argument.
                var startInfo = new ProcessStartInfo
                {
                    FileName = "/bin/bash",
                    ArgumentList = { "-c", command },
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    UseShellExecute = false
                };

                using var process = new Process { StartInfo = startInfo };

                // A false return is logged and treated as failure without any exit code to report.
                if (!process.Start())
                {
                    _logger.LogError("bash process could not be started.");
                    return false;
                }

                // Both pipes are drained before the wait: a child that fills a redirected pipe
                // nobody reads blocks on the write, and WaitForExitAsync would then never finish.
                var standardOutputTask = process.StandardOutput.ReadToEndAsync(cancellationToken);
                var standardErrorTask = process.StandardError.ReadToEndAsync(cancellationToken);

                // When the token is canceled, this wait ends with OperationCanceledException,
                // which is logged and rethrown below.
                await process.WaitForExitAsync(cancellationToken);

                // Trim drops the trailing newline most commands print.
                var output = (await standardOutputTask).Trim();
                var error = (await standardErrorTask).Trim();

                // Only stderr goes into the failure log, so output a command writes to stdout
                // before failing is not recorded.
                if (process.ExitCode != 0)
                {
                    _logger.LogError(
                        "bash command failed. ExitCode: {ExitCode}. Error: {Error}",
                        process.ExitCode,
                        error);
                    return false;
                }

                _logger.LogDebug("bash command completed successfully. OutputLength: {OutputLength}.", output.Length);
                return true;
            }
            catch (OperationCanceledException)
            {
                // Cancellation is rethrown rather than turned into false, so callers can tell a
                // cancel apart from a failed command.
                _logger.LogWarning("bash command execution was canceled.");
                throw;
            }
            catch (Exception ex)
            {
                // Any other exception, such as a Win32Exception when /bin/bash cannot be started,
                // is logged and reported as false.
                _logger.LogError(
                    ex,
                    "An unexpected error occurred while executing a bash command."
                    );
                return false;
            }
        }
        /// <summary>
        /// Like the overload above, this one passes the command as one separate argument after
        /// "-c", so bash gets it verbatim without another layer of quoting.
        /// </summary>
        public async Task<bool> RunPowerShellAsync(GlobalCommandShellCommand commandEnum, string isoFile, CancellationToken cancellationToken = default)
        {
            // Any enum value other than Mount or Dismount maps to "", which the check below turns
            // into a false result without starting bash.
            var command = GetGlobalCommandShellCommand(commandEnum, isoFile);
            if (string.IsNullOrWhiteSpace(command))
            {
                _logger.LogWarning("bash execution was skipped because the command is empty.");
                return false;
            }

            try
            {
                _logger.LogDebug("Starting bash command execution.");


                var startInfo = new ProcessStartInfo
                {
                    FileName = "/bin/bash",
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    UseShellExecute = false
                };
                startInfo.ArgumentList.Add("-c");
                startInfo.ArgumentList.Add(command);

                using var process = new Process { StartInfo = startInfo };

                if (!process.Start())
                {
                    _logger.LogError("bash process could not be started.");
                    return false;
                }

                var standardOutputTask = process.StandardOutput.ReadToEndAsync(cancellationToken);
                var standardErrorTask = process.StandardError.ReadToEndAsync(cancellationToken);

                await process.WaitForExitAsync(cancellationToken);

                var output = (await standardOutputTask).Trim();
                var error = (await standardErrorTask).Trim();

                if (process.ExitCode != 0)
                {
                    _logger.LogError(
                        "bash command failed. ExitCode: {ExitCode}. Error: {Error}",
                        process.ExitCode,
                        error);
                    return false;
                }

                _logger.LogDebug("bash command completed successfully. OutputLength: {OutputLength}.", output.Length);
                return true;
            }
            catch (OperationCanceledException)
            {
                _logger.LogWarning("bash command execution was canceled.");
                throw;
            }
            catch (Exception ex)
            {
                _logger.LogError(
                    ex,
                    "An unexpected error occurred while executing a bash command."
                    );
                return false;
            }
        }

        /// <summary>
        /// Mount attaches the ISO to the fixed folder /mnt/iso, and Dismount unmounts that folder
        /// and ignores isoFile. Both commands run through bash -c in the overload above.
        /// </summary>
        private string GetGlobalCommandShellCommand(GlobalCommandShellCommand commandEnum, string isoFile)
        {
            switch (commandEnum)
            {
                // The command is parsed by bash, so isoFile must be quoted. For example, "/data/a
                // b.iso" becomes mount -o loop '/data/a b.iso' /mnt/iso, and the space stays
                // inside one argument.
                case GlobalCommandShellCommand.Mount: return "mount -o loop " + QuoteForBash(isoFile) + " /mnt/iso";
                case GlobalCommandShellCommand.Dismount: return "umount /mnt/iso";
                default: return "";
            }
        }

        private static string QuoteForBash(string? value)
        {
            // Inside single quotes bash treats every character literally except the closing quote,
            // so each ' is written as '\'' (close, escaped quote, reopen). For example, it's
            // becomes 'it'\''s'. A null value becomes an empty quoted argument.
            return "'" + (value ?? string.Empty).Replace("'", "'\\''") + "'";
        }

        /// <summary>
        /// This looks up the loop device that holds the ISO and returns the folder it is mounted
        /// on, trimmed. An ISO that is not mounted gives null.
        /// </summary>
        public async Task<string?> GetMountedDriveLetterAsync(string isoPath, CancellationToken cancellationToken = default)
        {

            if (string.IsNullOrWhiteSpace(isoPath))
            {
                _logger.LogWarning("Drive letter lookup was skipped because the ISO path is empty.");
                return null;
            }

            try
            {
                _logger.LogDebug(
                    "Resolving mounted drive letter for ISO path '{IsoPath}'.",
                    isoPath);

                // losetup -j prints the loop device backed by the file, and findmnt --source then
                // prints that device's mount target without a header (-n). If the ISO is not
                // attached, the device substitution is empty, and the empty output or nonzero exit
                // both lead to null below.
                var startInfo = new ProcessStartInfo
                {
                    FileName = "/bin/bash",
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    UseShellExecute = false
                };
                startInfo.ArgumentList.Add("-c");
                startInfo.ArgumentList.Add("findmnt -n -o TARGET --source \"$(losetup -n -O NAME -j \"$1\")\"");
                // With bash -c, the first argument after the script becomes $0, so this
                // placeholder is what makes the ISO path arrive as $1.
                startInfo.ArgumentList.Add("bash");
                // Each argument is passed separately (the ISO path as $1), so spaces or quotes in
                // the ISO path need no escaping here.
                startInfo.ArgumentList.Add(isoPath);

                using var process = new Process { StartInfo = startInfo };

                if (!process.Start())
                {
                    _logger.LogError(
                        "bash process could not be started while resolving drive letter for ISO path '{IsoPath}'.",
                        isoPath);
                    return null;
                }

                var standardOutputTask = process.StandardOutput.ReadToEndAsync(cancellationToken);
                var standardErrorTask = process.StandardError.ReadToEndAsync(cancellationToken);

                await process.WaitForExitAsync(cancellationToken);

                var output = (await standardOutputTask).Trim();
                var error = (await standardErrorTask).Trim();

                // A failed lookup returns null just like an unmounted ISO, so callers see the same
                // result in both cases.
                if (process.ExitCode != 0)
                {
                    _logger.LogError(
                        "Drive letter lookup failed for ISO path '{IsoPath}'. ExitCode: {ExitCode}. Error: {Error}",
                        isoPath,
                        process.ExitCode,
                        error);
                    return null;
                }

                // If findmnt prints several targets, the trimmed multi-line text is returned as
                // one string.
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

                return output;
            }
            catch (OperationCanceledException)
            {
                // As in the command methods, cancellation is rethrown rather than reported as
                // null.
                _logger.LogWarning(
                    "Drive letter lookup was canceled for ISO path '{IsoPath}'.",
                    isoPath);
                throw;
            }
            catch (Exception ex)
            {
                // Unexpected exceptions, including a failure to start bash, give null instead of
                // propagating.
                _logger.LogError(
                    ex,
                    "An unexpected error occurred while resolving the mounted drive letter for ISO path '{IsoPath}'.",
                    isoPath);
                return null;
            }
        }
        /// <summary>
        /// Argument and source checks throw before anything is logged. Unlike the bash methods,
        /// failures inside the try are logged and rethrown, not turned into a return value. Folders
        /// are created in a first pass, so empty source folders are reproduced too.
        /// </summary>
        public async Task CopyDirectoryAsync(string sourceRoot, string destinationRoot, CancellationToken cancellationToken = default)
        {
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

                // The root is created even when the source has no entries, so an empty source
                // still yields an empty destination folder.
                Directory.CreateDirectory(destinationRoot);

                foreach (var sourceDirectory in Directory.EnumerateDirectories(sourceRoot, "*", SearchOption.AllDirectories))
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    // For example, source "/src" and directory "/src/a/b" give "a/b", which maps
                    // to "/dst/a/b" under destination "/dst".
                    var relativePath = Path.GetRelativePath(sourceRoot, sourceDirectory);
                    var destinationDirectory = Path.Combine(destinationRoot, relativePath);

                    Directory.CreateDirectory(destinationDirectory);
                }

                foreach (var sourceFile in Directory.EnumerateFiles(sourceRoot, "*", SearchOption.AllDirectories))
                {
                    // The token is checked between files. A file that is mid-copy is interrupted
                    // through the same token inside CopyFileAsync.
                    cancellationToken.ThrowIfCancellationRequested();

                    var relativePath = Path.GetRelativePath(sourceRoot, sourceFile);
                    var destinationFile = Path.Combine(destinationRoot, relativePath);
                    var destinationDirectory = Path.GetDirectoryName(destinationFile)!;

                    Directory.CreateDirectory(destinationDirectory);

                    // Files are copied one at a time, and each is awaited before the next.
                    // Existing destination files are overwritten.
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
            catch (Exception ex)
            {
                // Files copied before an error stay in the destination, because nothing is rolled
                // back.
                _logger.LogError(
                    ex,
                    "Recursive directory copy failed from '{SourceRoot}' to '{DestinationRoot}'.",
                    sourceRoot,
                    destinationRoot);
                throw;
            }
        }

        /// <summary>
        /// Copies one file and overwrites the destination. Argument and existence checks throw
        /// before logging, while errors during the copy are logged and rethrown.
        /// </summary>
        public async Task CopyFileAsync(string sourceFile, string destinationFile, CancellationToken cancellationToken = default)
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
                // A bare file name such as "a.txt" gives an empty directory name, so nothing is
                // created, and the file is written relative to the working directory.
                var destinationDirectory = Path.GetDirectoryName(destinationFile);
                if (!string.IsNullOrWhiteSpace(destinationDirectory))
                {
                    Directory.CreateDirectory(destinationDirectory);
                }

                _logger.LogDebug(
                    "Copying file from '{SourceFile}' to '{DestinationFile}'.",
                    sourceFile,
                    destinationFile);

                // FileShare.Read lets other readers keep the source open, SequentialScan marks the
                // access as front-to-back, and Asynchronous opens the handle for asynchronous I/O.
                await using var sourceStream = new FileStream(
                    sourceFile,
                    FileMode.Open,
                    FileAccess.Read,
                    FileShare.Read,
                    FileCopyBufferSize,
                    FileOptions.Asynchronous | FileOptions.SequentialScan);

                // FileMode.Create truncates an existing destination at once, and FileShare.None
                // keeps other handles out while writing. A canceled or failed copy leaves the
                // bytes written so far.
                await using var destinationStream = new FileStream(
                    destinationFile,
                    FileMode.Create,
                    FileAccess.Write,
                    FileShare.None,
                    FileCopyBufferSize,
                    FileOptions.Asynchronous | FileOptions.SequentialScan);

                // Copies in 1 MiB chunks and checks the token between chunks.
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
            catch (Exception ex)
            {
                // The exception is logged here and rethrown, so CopyDirectoryAsync logs the same
                // failure again on its own level.
                _logger.LogError(
                    ex,
                    "File copy failed from '{SourceFile}' to '{DestinationFile}'.",
                    sourceFile,
                    destinationFile);
                throw;
            }
        }

        /// <summary>
        /// This writes the assignment JSON next to the agent MSI in the galriNor folder. The MSI comes
        /// from the local deployments folder if it exists there, or is downloaded if not. It
        /// returns false on any failure and logs the error rather than throwing.
        /// </summary>
        public async Task<bool>  UpdateAgentMsiFiles(string assignmentJson)
        {
            // Both paths end in the same file name, so the local MSI and the staged copy share one
            // name in different folders.
            string localMsiPath = Path.Combine(GlobalData.PATH_AGENT_DEPLOYMENTS, "welreTix.agent_Package_x64.msi");
            string agentLocalPath = Path.Combine(GlobalData.PATH_AGENT_DEPLOYMENTS_ISOCREATOR, @"galriNor", "welreTix.agent_Package_x64.msi");
            string assignmentJsonFilePath = Path.Combine(GlobalData.PATH_AGENT_DEPLOYMENTS_ISOCREATOR, @"galriNor", "SC_Assignments.json");
            // Stays empty unless the download branch runs.
            string? tempCloudPath = string.Empty;
            // The galriNor folder is never created here; if it is missing, the method stops before
            // writing anything.
            if (!Directory.Exists(Path.Combine(GlobalData.PATH_AGENT_DEPLOYMENTS_ISOCREATOR, @"galriNor" )))
            {
                GlobalData.logger.LogError(Path.Combine(GlobalData.PATH_AGENT_DEPLOYMENTS_ISOCREATOR, @"galriNor") + " does not exist!");
                return false;
            }
            try
            {
                // The JSON is written before the MSI step. If the MSI step then fails, the method
                // returns false but the new JSON stays in galriNor.
                File.WriteAllText(assignmentJsonFilePath, assignmentJson);
            }
            catch (Exception ex)
            {
                GlobalData.logger.LogError("WriteAssignmentJson: " + ex);
                return false;
            }
            // A local MSI always takes precedence over the download, and it overwrites any MSI
            // already in galriNor.
            if (File.Exists(localMsiPath))
            {
                try
                {
                    // The overwrite flag true replaces an MSI already staged in galriNor.
                    File.Copy(localMsiPath, agentLocalPath, true);
                }
                catch (Exception ex)
                {
                    GlobalData.logger.LogError("CopyLocalMsiAssignmentJson: " + ex);
                    return false;
                }
            }
            else
            {
                // The provider's value is used directly as the request URL for the download below.
                tempCloudPath = await _globalResourceProvider.GetValueAsync(GlobalResourceKey.welreTixAgentPackagePath);
                // Create and configure the HttpClient with a timeout of 10 minutes (600 seconds)
                var httpClient = new HttpClient
                {
                    Timeout = TimeSpan.FromSeconds(600)
                };
                try
                {
                    // Send a GET request and automatically dispose the response using a `using` statement.
                    using (HttpResponseMessage response = await httpClient.GetAsync(tempCloudPath))
                    {
                        // By default GetAsync completes only after the whole body is buffered, so
                        // this message is logged after the transfer, within the 600-second
                        // timeout. EnsureSuccessStatusCode then throws on a non-success status
                        // before the file is opened, so a refused request leaves any earlier MSI
                        // intact.
                        GlobalData.logger.LogInformation("Agent MSI Download Started!");
                        // Throw an exception if the request was not successful
                        response.EnsureSuccessStatusCode();
                        // Read the response stream and copy it to the local file stream
                        using (Stream contentStream = await response.Content.ReadAsStreamAsync())
                        using (Stream fileStream = new FileStream(agentLocalPath, FileMode.Create, FileAccess.Write, FileShare.None, 8192, true))
                        {
                            // Streams the body into a FileStream opened for async writes with an
                            // 8192-byte buffer.
                            await contentStream.CopyToAsync(fileStream);
                        }
                        // Returning here disposes the file, content and response before the caller
                        // resumes. The final return below is reached only through the local-copy
                        // branch.
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    // A failed or partial download can leave a truncated MSI in galriNor, because
                    // FileMode.Create has already replaced the earlier file.
                    GlobalData.logger.LogError("DownloadUpdateAgentMsiFiles: " + ex);
                    return false;
                }
            }
            // Reached only after the JSON write and the local MSI copy both succeeded.
            return true;
        }
    }
}

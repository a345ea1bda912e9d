/*
 * Copies one file from an SMB share to a local directory on Linux by mounting the share under /tmp
 * for the length of one call. CopyFileFromWindowsShareToTmpAsync writes the login data to a
 * per-call credentials file, mounts the share with `mount -t cifs`, copies the file, and in its
 * finally block unmounts and deletes the mount point and the credentials file. RunProcessAsync
 * runs each external command (chmod, mount, umount) without a shell and returns its exit code and
 * captured output.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace welreTix.netcore.Controller
{
	public static class LinuxCopyFromWindowsController
	{
        /// <summary>
        /// Returns the local path of the copy, and an existing file there is overwritten. Only the
        /// last segment of remoteFile becomes the local name, so "\docs\a.txt" becomes rel
        /// "docs/a.txt" and the destination "/tmp/a.txt" when no destinationDirectory is given.
        /// </summary>
        public static async Task<string> CopyFileFromWindowsShareToTmpAsync(
            string sharePath,
            string remoteFile,         // relativ oder komplett (\ oder /)
            string domain,
            string username,
            string password,
            string destinationDirectory = null,   // optional – wenn null → /tmp
            CancellationToken ct = default)
        {
            // The Unix file-mode APIs and the mount command used below only exist on Unix-like
            // systems, so other platforms are rejected before anything is created.
            if (!OperatingSystem.IsLinux())
            {
                throw new PlatformNotSupportedException("Nur unter Linux lauffähig.");
            }

            // Zielordner bestimmen
            string targetDir = destinationDirectory ?? "/tmp";

            // Sicherstellen, dass der Zielordner existiert
            Directory.CreateDirectory(targetDir);

            if (!Directory.Exists(targetDir))
            {
                throw new IOException($"Zielordner konnte nicht erstellt/gefunden werden: {targetDir}");
            }

            // Temporäre Mount-Umgebung außerhalb des eigentlichen Zielordners
            string runId = Guid.NewGuid().ToString("N");
            // A GUID in "N" format (32 hex digits, no hyphens) gives each call its own mount point
            // and credentials file, so concurrent calls do not collide. Keeping both under /tmp,
            // apart from targetDir, means the cleanup deletes never touch the destination folder.
            string mountPoint = Path.Combine("/tmp", $"smb_{runId}");           // Mount immer in /tmp
            string credFile = Path.Combine("/tmp", $"smbcred_{runId}");

            // Pfad normalisieren
            string rel = remoteFile.TrimStart('\\', '/').Replace('\\', '/');
            // If remoteFile ends in a separator, the name is empty and the source is a directory,
            // so the File.Exists check below rejects it before any copy.
            string fileName = Path.GetFileName(rel);

            // Zieldatei
            string destPath = Path.Combine(targetDir, fileName);

            Directory.CreateDirectory(mountPoint);

            if (!Directory.Exists(mountPoint))
            {
                throw new IOException($"Mountpoint konnte nicht erstellt werden: {mountPoint}");
            }

            // The credentials file is written inside this try, so the finally block removes it
            // even when writing or mounting fails.
            try
            {
                // Credentials
                StringBuilder credBuilder = new StringBuilder();
                // The file is a list of key=value lines; the domain line is left out when the
                // domain is blank.
                if (!string.IsNullOrWhiteSpace(domain))
                {
                    credBuilder.AppendLine($"domain={domain}");
                }
                credBuilder.AppendLine($"username={username}");
                credBuilder.AppendLine($"password={password}");

                // CreateNew makes the open fail if a file with this name already exists, rather
                // than writing into it. UnixCreateMode creates the file readable and writable only
                // by its owner from the start.
                FileStreamOptions credOptions = new FileStreamOptions { Mode = FileMode.CreateNew, Access = FileAccess.Write, UnixCreateMode = UnixFileMode.UserRead | UnixFileMode.UserWrite };
                // UTF-8 is written without a byte-order mark, because a mark would become part of
                // the first key in the file.
                await using (StreamWriter credWriter = new StreamWriter(credFile, new UTF8Encoding(encoderShouldEmitUTF8Identifier: false), credOptions))
                {
                    await credWriter.WriteAsync(credBuilder.ToString().AsMemory(), ct);
                }

                // The 0600 mode is applied again here, and chmod 600 is the fallback if that
                // throws; the exit code of chmod is not checked.
                try
                {
                    File.SetUnixFileMode(credFile, UnixFileMode.UserRead | UnixFileMode.UserWrite);
                }
                catch
                {
                    await RunProcessAsync("chmod", new[] { "600", credFile }, ct);
                }

                // Share einhängen in /tmp/smb_xxx
                // The password goes through the credentials file rather than the mount options, so
                // it does not appear in the process argument list.
                string mountUrl = $"credentials={credFile},vers=3.0,iocharset=utf8,serverino,dir_mode=0755,file_mode=0644";

                (int mountExit, string mountOut, string mountErr) =
                    await RunProcessAsync("mount",
                        new[] { "-t", "cifs", sharePath, mountPoint, "-o", mountUrl },
                        ct);

                // A non-zero exit aborts with mount's stderr in the message, and the finally block
                // still runs the cleanup.
                if (mountExit != 0)
                {
                    throw new InvalidOperationException($"Mount fehlgeschlagen (exit={mountExit}). Details: {mountErr}");
                }

                // Quell-Datei
                string source = Path.Combine(mountPoint, rel);

                // File.Exists returns false both for a missing path and for a directory.
                if (!File.Exists(source))
                {
                    throw new FileNotFoundException("Remote-Datei nicht gefunden.", source);
                }

                // Kopieren in den Zielordner – überschreiben erlaubt
                File.Copy(source, destPath, overwrite: true);

                // Rückgabe
                return destPath;
            }
            finally
            {
                // Aufräumen – niemals /tmp löschen!
                try { await RunProcessAsync("umount", new[] { mountPoint }, ct); } catch { }
                // Each cleanup step has its own try, so one failure does not skip the others, and
                // a cleanup exception never replaces the exception or return value of the try
                // block.
                try { Directory.Delete(mountPoint, recursive: true); } catch { }
                try { File.Delete(credFile); } catch { }
            }
        }

        /// <summary>
        /// UseShellExecute false starts the program directly, and ArgumentList hands over each
        /// element as a separate argument. Paths containing spaces therefore need no quoting.
        /// </summary>
        private static async Task<(int exitCode, string stdout, string stderr)> RunProcessAsync(
    string fileName,
    string[] args,
    CancellationToken ct)
        {
            ProcessStartInfo psi = new ProcessStartInfo
            {
                FileName = fileName,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false
            };

            foreach (string a in args)
            {
                psi.ArgumentList.Add(a);
            }

            using Process proc = new Process { StartInfo = psi };

            proc.Start();
            // Both streams are read before waiting for exit, so a child that fills a pipe buffer
            // cannot block while no one reads it.
            Task<string> stdoutTask = proc.StandardOutput.ReadToEndAsync();
            Task<string> stderrTask = proc.StandardError.ReadToEndAsync();

            await proc.WaitForExitAsync(ct);

            string stdout = await stdoutTask;
            string stderr = await stderrTask;
            return (proc.ExitCode, stdout, stderr);
        }
    }
}

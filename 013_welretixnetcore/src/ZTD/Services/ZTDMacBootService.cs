/*
 * Sets up network-boot assets and the MacBoot settings of an INI file under a configured root
 * directory. PrepareAsync validates the configuration, checks each ISO against the SHA-256 digest
 * in its sidecar file and copies it into RootPath/iso-store. When ARM64 is requested, it also
 * pulls a signed GRUB image out of the ARM64 ISO with an external tar process, then merges the
 * settings into the INI. ApplyIniAsync waits for the INI to stop changing, merges the settings
 * again and checks that they are still there. INI writes go through a single process-wide
 * semaphore and are replaced atomically by a rename from a temporary file.
 */
using System.Diagnostics;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using ZTD.Models;

namespace ZTD.Services;

public static class ZTDMacBootService
{
    /// <summary>
    /// Path of the GRUB image inside the ARM64 ISO, given to tar with forward slashes and converted
    /// to the local separator after extraction.
    /// </summary>
    private const string Arm64GrubIsoMember = "portablepxe/grubnetaa64.efi.signed";

    /// <summary>
    /// The false argument leaves out the byte-order mark, so rewritten INI files start directly
    /// with text; reads strip a leading U+FEFF in case one is already there.
    /// </summary>
    private static readonly UTF8Encoding IniEncoding = new(false);
    /// <summary>
    /// Lets only one INI read-modify-write run at a time within this process, so two concurrent
    /// callers cannot lose each other's edits.
    /// </summary>
    private static readonly SemaphoreSlim IniGate = new(1, 1);
    /// <summary>
    /// Finds the first run of exactly 64 hex digits in either case; the lookarounds reject a window
    /// inside a longer hex run, so a 65-digit run yields no match at all.
    /// </summary>
    private static readonly Regex ChecksumPattern = new(
        @"(?i)(?<![0-9a-f])[0-9a-f]{64}(?![0-9a-f])",
        RegexOptions.Compiled);

    /// <summary>
    /// The INI is written last because, for ARM64, BuildIni hashes the GRUB file that
    /// ExtractArm64GrubAsync has just placed; reversing the steps would hash a missing or stale
    /// file.
    /// </summary>
    public static async Task PrepareAsync(
        string assetDirectory,
        ZTDConfiguration configuration,
        CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(configuration);
        // With MacBoot disabled, nothing is validated, copied or written, so an invalid
        // configuration passes silently.
        if (!configuration.EnableMacBoot)
        {
            return;
        }

        Validate(configuration);
        cancellationToken.ThrowIfCancellationRequested();
        string x64Iso = await VerifyAndStageIsoAsync(
            assetDirectory,
            configuration.MacBootIsoFileName,
            configuration.MacBootIsoSha256FileName,
            configuration.RootPath,
            cancellationToken).ConfigureAwait(false);
        if (ZTDArm64AssetService.IsRequested(configuration))
        {
            string arm64Iso = await VerifyAndStageIsoAsync(
                assetDirectory,
                configuration.Arm64MacBootIsoFileName,
                configuration.Arm64MacBootIsoSha256FileName,
                configuration.RootPath,
                cancellationToken).ConfigureAwait(false);
            await ExtractArm64GrubAsync(
                arm64Iso,
                GetArm64GrubPath(configuration),
                cancellationToken).ConfigureAwait(false);
        }
        await WriteIniAsync(configuration, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Unlike PrepareAsync, this copies no ISO and extracts no GRUB. With ARM64 requested, it still
    /// needs the GRUB file at GetArm64GrubPath, because BuildIni hashes it.
    /// </summary>
    public static async Task ApplyIniAsync(
        ZTDConfiguration configuration, 
        CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(configuration);
        if (!configuration.EnableMacBoot)
        {
            return;
        }

        Validate(configuration);
        // Blocks until the INI has existed unchanged for three 250 ms polls, or throws
        // TimeoutException after PortablePxeIniWaitSeconds.
        await WaitForStableIniAsync(
            GetIniPath(configuration), 
            configuration.PortablePxeIniWaitSeconds,
            cancellationToken).ConfigureAwait(false);
        await WriteIniAsync(configuration, cancellationToken).ConfigureAwait(false);

        // Pauses before reading back, so a concurrent rewrite of the file that drops these keys
        // can show up before the check.
        await Task.Delay(TimeSpan.FromMilliseconds(750), cancellationToken).ConfigureAwait(false);
        // Only one extra write-and-check is tried; if the keys are missing again, the method fails
        // instead of looping.
        if (!await HasRequiredSettingsAsync(configuration, cancellationToken).ConfigureAwait(false))
        {
            await WriteIniAsync(configuration, cancellationToken).ConfigureAwait(false);
            if (!await HasRequiredSettingsAsync(configuration, cancellationToken).ConfigureAwait(false))
            {
                throw new IOException("PortablePXE MacBoot settings were not retained in portable-pxe.ini.");
            }
        }
    }

    /// <summary>
    /// Throws on the first rule broken. The ARM64 rules apply only when
    /// ZTDArm64AssetService.IsRequested returns true for this configuration.
    /// </summary>
    public static void Validate(ZTDConfiguration configuration)
    {
        ArgumentNullException.ThrowIfNull(configuration);
        if (string.IsNullOrWhiteSpace(configuration.RootPath) 
            || !Path.IsPathFullyQualified(configuration.RootPath))
        {
            throw new ArgumentException("RootPath must be an absolute filesystem path.");
        }
        ValidateFileName(
            configuration.MacBootIsoFileName, 
            ".iso", 
            nameof(configuration.MacBootIsoFileName));
        ValidateFileName(
            configuration.MacBootIsoSha256FileName, 
            ".sha256", 
            nameof(configuration.MacBootIsoSha256FileName));
        ValidateFileName(
            configuration.PortablePxeIniFileName, 
            ".ini", 
            nameof(configuration.PortablePxeIniFileName));
        ValidateTargetName(configuration.MacBootUnknownTarget, nameof(configuration.MacBootUnknownTarget));
        // Bounds the stable-file wait to between 1 and 120 seconds inclusive; 0 and 121 are both
        // rejected.
        if (configuration.PortablePxeIniWaitSeconds is < 1 or > 120)
        {
            throw new ArgumentOutOfRangeException(nameof(configuration.PortablePxeIniWaitSeconds));
        }
        if (ZTDArm64AssetService.IsRequested(configuration))
        {
            // Both the x64 and ARM64 sections of the INI name shim as the known target, and this
            // ties that value to the Arm64UseShim flag.
            if (!configuration.Arm64UseShim)
            {
                throw new ArgumentException("ARM64 MacBoot requires Arm64UseShim=true.");
            }
            ValidateFileName(
                configuration.Arm64MacBootIsoFileName,
                ".iso",
                nameof(configuration.Arm64MacBootIsoFileName));
            ValidateFileName(
                configuration.Arm64MacBootIsoSha256FileName,
                ".sha256",
                nameof(configuration.Arm64MacBootIsoSha256FileName));
            ValidateFileName(
                configuration.Arm64LinuxGrubNetFileName,
                ".signed",
                nameof(configuration.Arm64LinuxGrubNetFileName));
            ValidateTargetName(
                configuration.MacBootUnknownTargetArm64,
                nameof(configuration.MacBootUnknownTargetArm64));
            // The comparison ignores case, so targets "Live" and "live" count as the same name and
            // are rejected.
            if (string.Equals(
                configuration.MacBootUnknownTarget,
                configuration.MacBootUnknownTargetArm64,
                StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("x64 and ARM64 MacBoot target names must differ.");
            }
            // The fixed prefix has 21 characters and the suffix has 25, so 46 are fixed and the
            // target name may have at most 81 characters. An 82-character name gives 128 and
            // throws.
            if (("boot/macboot/targets/" + configuration.MacBootUnknownTargetArm64 +
                 "/live/filesystem.squashfs").Length > 127)
            {
                throw new ArgumentException("ARM64 MacBoot target produces a TFTP path longer than 127 characters.");
            }
        }
    }

    /// <summary>
    /// Returns the path in RootPath/iso-store. The source is copied only when that path is a
    /// different file and does not already hold a copy with the expected length and digest.
    /// </summary>
    private static async Task<string> VerifyAndStageIsoAsync(
        string assetDirectory,
        string isoName,
        string shaName,
        string rootPath,
        CancellationToken ct)
    {
        string sourceIso = Path.Combine(assetDirectory, isoName);
        string checksumPath = Path.Combine(assetDirectory, shaName);
        ZTDBootAssetService.EnsureNonEmptyFile(sourceIso);
        ZTDBootAssetService.EnsureNonEmptyFile(checksumPath);
        // Caps the sidecar at 1 MiB before it is read completely into memory as text.
        if (new FileInfo(checksumPath).Length > 1024 * 1024)
        {
            throw new InvalidDataException("MOK ISO SHA-256 sidecar exceeds the maximum size.");
        }

        string checksumText = await File.ReadAllTextAsync(checksumPath, ct).ConfigureAwait(false);
        Match match = ChecksumPattern.Match(checksumText);
        if (!match.Success)
        {
            throw new InvalidDataException("MOK ISO checksum file has no SHA-256 digest.");
        }

        // Only the first digest in the sidecar is used. It is uppercased, and the ordinal
        // comparisons that follow match only when ComputeSha256Async returns the same case.
        string expected = match.Value.ToUpperInvariant();
        string actual = await ZTDBootAssetService.ComputeSha256Async(sourceIso, ct).ConfigureAwait(false);
        if (!string.Equals(expected, actual, StringComparison.Ordinal))
        {
            throw new InvalidDataException("MOK ISO source does not match its SHA-256 checksum.");
        }

        string storeDirectory = Path.Combine(rootPath, "iso-store");
        Directory.CreateDirectory(storeDirectory);
        string destination = Path.Combine(storeDirectory, isoName);
        var pathComparison = OperatingSystem.IsWindows()
            ? StringComparison.OrdinalIgnoreCase
            : StringComparison.Ordinal;
        // When the asset directory is the store itself, source and destination are one file, and
        // copying it onto itself is skipped. Case is ignored only on Windows, matching how that
        // platform usually compares paths.
        if (string.Equals(
            Path.GetFullPath(sourceIso),
            Path.GetFullPath(destination),
            pathComparison))
        {
            return destination;
        }

        // Length is compared first because it is cheap; the whole destination is hashed only when
        // the lengths already agree.
        if (File.Exists(destination)
            && new FileInfo(destination).Length == new FileInfo(sourceIso).Length
            && string.Equals(
                expected,
                await ZTDBootAssetService.ComputeSha256Async(destination, ct).ConfigureAwait(false),
                StringComparison.Ordinal))
        {
            return destination;
        }

        // A random suffix gives each call its own temporary file, and FileMode.CreateNew fails
        // instead of overwriting should a file with that name already exist.
        string temporary = destination + "." + Guid.NewGuid().ToString("N") + ".tmp";
        try
        {
            await using (var input = new FileStream(
                sourceIso,
                FileMode.Open,
                FileAccess.Read,
                FileShare.Read,
                1024 * 1024,
                FileOptions.Asynchronous | FileOptions.SequentialScan))
            await using (var output = new FileStream(
                temporary,
                FileMode.CreateNew,
                FileAccess.Write,
                FileShare.None,
                1024 * 1024,
                FileOptions.Asynchronous | FileOptions.SequentialScan))
            {
                await input.CopyToAsync(output, 1024 * 1024, ct).ConfigureAwait(false);
                // The flush comes before the streams are disposed, so the bytes are in the file
                // when it is hashed again.
                await output.FlushAsync(ct).ConfigureAwait(false);
            }

            // Hashing the copy catches corruption during the copy; only a verified file replaces
            // the destination.
            string stagedHash = await ZTDBootAssetService.ComputeSha256Async(
                temporary,
                ct).ConfigureAwait(false);
            if (!string.Equals(expected, stagedHash, StringComparison.Ordinal))
            {
                throw new InvalidDataException("Staged MOK ISO failed SHA-256 validation.");
            }
            // The rename with overwrite replaces the destination in one step, so a reader never
            // sees a half-written ISO at that path.
            File.Move(temporary, destination, overwrite: true);
            return destination;
        }
        finally
        {
            // After a successful move the temporary name is gone, so this delete only runs when a
            // copy, hash or move has failed.
            if (File.Exists(temporary))
            {
                File.Delete(temporary);
            }
        }
    }

    /// <summary>
    /// Extracts into a uniquely named folder beside the target, checks the extracted file with
    /// EnsurePeFile for ARM64, and swaps it in through a temporary file. The extraction folder is
    /// removed whatever the outcome.
    /// </summary>
    private static async Task ExtractArm64GrubAsync(
        string isoPath,
        string grubPath,
        CancellationToken ct)
    {
        string destinationDirectory = Path.GetDirectoryName(grubPath)!;
        Directory.CreateDirectory(destinationDirectory);
        string extractionDirectory = Path.Combine(
            destinationDirectory,
            ".grub-extract-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(extractionDirectory);
        try
        {
            var startInfo = new ProcessStartInfo(ResolveTarExecutable())
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                WorkingDirectory = extractionDirectory,
                RedirectStandardError = true,
                RedirectStandardOutput = true
            };
            // The arguments are added one by one through ArgumentList, so paths with spaces reach
            // tar as single arguments without manual quoting. Naming one member makes tar extract
            // only that file.
            startInfo.ArgumentList.Add("-xf");
            startInfo.ArgumentList.Add(Path.GetFullPath(isoPath));
            startInfo.ArgumentList.Add("-C");
            startInfo.ArgumentList.Add(extractionDirectory);
            startInfo.ArgumentList.Add(Arm64GrubIsoMember);
            using var process = new Process { StartInfo = startInfo };
            if (!process.Start())
            {
                throw new IOException("tar.exe could not be started to extract ARM64 network GRUB.");
            }
            // Both redirected streams are drained while the process runs; if a pipe buffer filled
            // unread, tar could block and never exit.
            Task<string> errorTask = process.StandardError.ReadToEndAsync(ct);
            Task<string> outputTask = process.StandardOutput.ReadToEndAsync(ct);
            // Linking to ct and then adding a three-minute timer lets one catch handle both caller
            // cancellation and the time budget.
            using var timeout = CancellationTokenSource.CreateLinkedTokenSource(ct);
            timeout.CancelAfter(TimeSpan.FromMinutes(3));
            try
            {
                await process.WaitForExitAsync(timeout.Token).ConfigureAwait(false);
            }
            catch (OperationCanceledException exception)
            {
                if (!process.HasExited)
                {
                    // The process tree is killed on either cause, so tar does not keep running
                    // after this method gives up.
                    process.Kill(entireProcessTree: true);
                }
                // A cancelled caller gets the original OperationCanceledException. If only the
                // timer fired, the error becomes an IOException naming the time budget.
                if (ct.IsCancellationRequested)
                {
                    throw;
                }
                throw new IOException("ARM64 GRUB extraction exceeded its time budget.", exception);
            }
            await outputTask.ConfigureAwait(false);
            await errorTask.ConfigureAwait(false);
            // Any non-zero exit from tar is reported as the member being absent from the ISO,
            // whatever the actual cause.
            if (process.ExitCode != 0)
            {
                throw new InvalidDataException(
                    "ARM64 MOK ISO does not expose the required " +
                    Arm64GrubIsoMember + " member.");
            }

            string extractedPath = Path.Combine(
                extractionDirectory,
                Arm64GrubIsoMember.Replace('/', Path.DirectorySeparatorChar));
            ZTDBootAssetService.EnsurePeFile(extractedPath, requireArm64: true);
            // An existing non-empty GRUB file with the same hash is left untouched, so repeated
            // runs do not rewrite it.
            bool alreadyCurrent = File.Exists(grubPath) && new FileInfo(grubPath).Length > 0 &&
                string.Equals(
                    await ZTDBootAssetService.ComputeSha256Async(extractedPath, ct).ConfigureAwait(false),
                    await ZTDBootAssetService.ComputeSha256Async(grubPath, ct).ConfigureAwait(false),
                    StringComparison.Ordinal);
            if (alreadyCurrent)
            {
                return;
            }
            string temporary = grubPath + "." + Guid.NewGuid().ToString("N") + ".tmp";
            try
            {
                File.Copy(extractedPath, temporary);
                // The copy is checked again before the rename, so only a file that passes the
                // ARM64 PE check replaces grubPath.
                ZTDBootAssetService.EnsurePeFile(temporary, requireArm64: true);
                File.Move(temporary, grubPath, overwrite: true);
            }
            finally
            {
                if (File.Exists(temporary))
                {
                    File.Delete(temporary);
                }
            }
        }
        finally
        {
            if (Directory.Exists(extractionDirectory))
            {
                Directory.Delete(extractionDirectory, recursive: true);
            }
        }
    }

    /// <summary>
    /// On Linux the two bsdtar locations are tried in order and no other tar is accepted. On
    /// Windows the tool comes from the System32 folder. Any other operating system throws.
    /// </summary>
    private static string ResolveTarExecutable()
    {
        if (OperatingSystem.IsLinux())
        {
            foreach (string candidate in new[] { "/usr/bin/bsdtar", "/bin/bsdtar" })
            {
                if (File.Exists(candidate))
                {
                    return candidate;
                }
            }
            throw new PlatformNotSupportedException(
                "ARM64 MOK ISO extraction on Linux requires bsdtar with ISO-9660 support.");
        }

        if (!OperatingSystem.IsWindows())
        {
            throw new PlatformNotSupportedException(
                "ARM64 MOK ISO extraction requires Windows tar.exe or Linux bsdtar.");
        }

        string path = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.Windows),
            "System32",
            "tar.exe");
        if (!File.Exists(path))
        {
            throw new FileNotFoundException(
                "Windows tar.exe is required to extract ARM64 network GRUB from the ISO.",
                path);
        }
        return path;
    }

    /// <summary>
    /// A poll counts as stable when both length and last-write time equal the previous poll's
    /// values. The first poll compares against -1 and DateTime.MinValue, so it always sets the
    /// count to 0. Example: identical values at 0, 250 and 500 ms give counts 0, 1 and 2, and the
    /// method returns. Any change, or an IOException, sets the count back to 0.
    /// </summary>
    private static async Task WaitForStableIniAsync(
        string iniPath,
        int timeoutSeconds,
        CancellationToken ct)
    {
        // The deadline uses wall-clock UTC time, so the number of polls depends on how long each
        // one takes, not on a fixed count.
        DateTime deadline = DateTime.UtcNow.AddSeconds(timeoutSeconds);
        long previousLength = -1;
        DateTime previousWrite = DateTime.MinValue;
        int stableCount = 0;
        while (DateTime.UtcNow < deadline)
        {
            ct.ThrowIfCancellationRequested();
            if (File.Exists(iniPath))
            {
                try
                {
                    var info = new FileInfo(iniPath);
                    stableCount = info.Length == previousLength && info.LastWriteTimeUtc == previousWrite
                        ? stableCount + 1
                        : 0;
                    previousLength = info.Length;
                    previousWrite = info.LastWriteTimeUtc;
                    if (stableCount >= 2)
                    {
                        return;
                    }
                }
                catch (IOException)
                {
                    stableCount = 0;
                }
            }
            await Task.Delay(250, ct).ConfigureAwait(false);
        }
        throw new TimeoutException("PortablePXE did not expose a stable portable-pxe.ini before the timeout.");
    }

    /// <summary>
    /// Runs under IniGate and makes up to five attempts: IOExceptions on attempts 0 to 3 wait 250
    /// ms and retry, and one on attempt 4 propagates.
    /// </summary>
    private static async Task WriteIniAsync(ZTDConfiguration configuration, CancellationToken ct)
    {
        string iniPath = GetIniPath(configuration);
        Directory.CreateDirectory(Path.GetDirectoryName(iniPath)!);
        await IniGate.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            for (int attempt = 0; attempt < 5; attempt++)
            {
                ct.ThrowIfCancellationRequested();
                try
                {
                    string existing = File.Exists(iniPath)
                        ? await File.ReadAllTextAsync(iniPath, ct).ConfigureAwait(false)
                        : "[MacBoot]\r\n[Clients]\r\n";
                    string normalized = existing.TrimStart('\uFEFF');
                    string modified = BuildIni(normalized, configuration);
                    // The comparison ignores the difference between CRLF and LF, so a file that
                    // differs only in line endings is not rewritten, and its modification time
                    // does not change.
                    if (string.Equals(
                        normalized.Replace("\r\n", "\n"),
                        modified.Replace("\r\n", "\n"),
                        StringComparison.Ordinal))
                    {
                        return;
                    }

                    string temporary = iniPath + "." + Guid.NewGuid().ToString("N") + ".tmp";
                    try
                    {
                        await File.WriteAllTextAsync(temporary, modified, IniEncoding, ct)
                            .ConfigureAwait(false);
                        // The rename puts the whole new content in place in one step, so readers
                        // see either the old INI or the new one.
                        File.Move(temporary, iniPath, overwrite: true);
                        return;
                    }
                    finally
                    {
                        if (File.Exists(temporary))
                        {
                            File.Delete(temporary);
                        }
                    }
                }
                catch (IOException) when (attempt < 4)
                {
                    await Task.Delay(250, ct).ConfigureAwait(false);
                }
            }
        }
        finally
        {
            IniGate.Release();
        }
    }

    /// <summary>
    /// Rewrites only the managed keys and keeps other lines, comments and sections in their
    /// existing order. The result always uses CRLF line endings and ends with exactly one CRLF.
    /// </summary>
    private static string BuildIni(string existing, ZTDConfiguration configuration)
    {
        // Lone CR and CRLF both become LF before the split. Trailing blank lines are then dropped,
        // so each rebuild does not add more empty lines at the end.
        var lines = existing.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n').ToList();
        while (lines.Count > 0 && lines[^1].Length == 0)
        {
            lines.RemoveAt(lines.Count - 1);
        }

        Upsert(lines, "MacBoot", "Enabled", "true");
        Upsert(lines, "MacBoot", "AutoRegisterUnknown", "true");
        Upsert(lines, "MacBoot", "ReloadOnChange", "true");
        Upsert(lines, "MacBoot", "UnknownTarget", configuration.MacBootUnknownTarget);
        Upsert(lines, "MacBoot", "KnownTarget", "shim");
        Upsert(lines, "MacBoot", "IsoStore", Path.Combine(configuration.RootPath, "iso-store"));
        if (ZTDArm64AssetService.IsRequested(configuration))
        {
            string arm64Target = configuration.MacBootUnknownTargetArm64;
            string grubPath = GetArm64GrubPath(configuration);
            // Hashes the GRUB file on disk at the time of the write, so the INI records the digest
            // of the file that is actually there.
            string grubSha256 = ComputeSha256(grubPath);
            Upsert(lines, "MacBoot", "UnknownTargetArm64", arm64Target);
            Upsert(lines, "MacBoot", "KnownTargetArm64", "shim");
            Upsert(lines, "MacBoot", "LinuxGrubNetFileArm64", grubPath);
            Upsert(lines, "MacBoot", "LinuxGrubNetSha256Arm64", grubSha256);

            string section = "Target:" + arm64Target;
            Upsert(lines, section, "Type", "Iso");
            Upsert(lines, section, "Architecture", "arm64");
            Upsert(lines, section, "Iso", configuration.Arm64MacBootIsoFileName);
            Upsert(lines, section, "Adapter", "linux-live");
            Upsert(lines, section, "BootFile", "EFI/BOOT/BOOTAA64.EFI");
            Upsert(lines, section, "KernelFile", "live/vmlinuz");
            Upsert(lines, section, "InitrdFile", "live/initrd.img");
            Upsert(lines, section, "RootFsFile", "live/filesystem.squashfs");
            Upsert(
                lines,
                section,
                "KernelArgs",
                "boot=live components fetch=tftp://${net_default_server}/boot/macboot/targets/" +
                arm64Target +
                "/live/filesystem.squashfs ignore_uuid ip=dhcp nouveau.modeset=0 nomodeset kho=off " +
                "console=tty0 console=ttyAMA0,115200");
        }
        // Ensures a [Clients] section exists even when the source INI lacked one; if it is already
        // present, nothing changes.
        EnsureSection(lines, "Clients");

        return string.Join("\r\n", lines) + "\r\n";
    }

    private static void Upsert(List<string> lines, string section, string key, string value)
    {
        int start = EnsureSection(lines, section);
        int end = FindSectionEnd(lines, start);
        int found = -1;
        for (int i = start + 1; i < end; i++)
        {
            int equals = lines[i].IndexOf('=');
            // Keys match case-insensitively after trimming, so " enabled =x" is found and
            // rewritten as "Enabled=true".
            if (equals >= 0 && string.Equals(lines[i][..equals].Trim(), key, StringComparison.OrdinalIgnoreCase))
            {
                if (found < 0)
                {
                    found = i;
                    lines[i] = key + "=" + value;
                }
                else
                {
                    // Decrementing i and end after the removal keeps the scan and the insertion
                    // point lined up with the shortened list.
                    lines.RemoveAt(i--);
                    end--;
                }
            }
        }
        if (found < 0)
        {
            lines.Insert(end, key + "=" + value);
        }
    }

    /// <summary>
    /// Returns the index of the first header whose trimmed name matches case-insensitively. If none
    /// matches, it appends the header at the end, after a blank separator line when the last line
    /// has text.
    /// </summary>
    private static int EnsureSection(List<string> lines, string section)
    {
        for (int i = 0; i < lines.Count; i++)
        {
            string trimmed = lines[i].Trim();
            if (trimmed.StartsWith("[", StringComparison.Ordinal) &&
                trimmed.EndsWith("]", StringComparison.Ordinal) &&
                string.Equals(trimmed[1..^1], section, StringComparison.OrdinalIgnoreCase))
            {
                return i;
            }
        }
        if (lines.Count > 0 && lines[^1].Length > 0)
        {
            lines.Add(string.Empty);
        }
        lines.Add("[" + section + "]");
        return lines.Count - 1;
    }

    /// <summary>
    /// The section ends at the next line that looks like a header, or at the end of the list, so
    /// keys are only searched and inserted within their own section.
    /// </summary>
    private static int FindSectionEnd(List<string> lines, int start)
    {
        for (int i = start + 1; i < lines.Count; i++)
        {
            string trimmed = lines[i].Trim();
            if (trimmed.StartsWith("[", StringComparison.Ordinal) && trimmed.EndsWith("]", StringComparison.Ordinal))
            {
                return i;
            }
        }
        return lines.Count;
    }

    /// <summary>
    /// Checks only the key values that identify this configuration, not every key BuildIni writes.
    /// For x64-only setups, UnknownTarget alone decides.
    /// </summary>
    private static async Task<bool> HasRequiredSettingsAsync(
        ZTDConfiguration configuration,
        CancellationToken ct)
    {
        string actual = (await File.ReadAllTextAsync(GetIniPath(configuration), ct).ConfigureAwait(false))
            .TrimStart('\uFEFF');
        bool arm64 = ZTDArm64AssetService.IsRequested(configuration);
        if (!HasIniValue(actual, "MacBoot", "UnknownTarget", configuration.MacBootUnknownTarget))
        {
            return false;
        }
        if (!arm64)
        {
            return true;
        }
        return HasIniValue(
                actual,
                "MacBoot",
                "UnknownTargetArm64",
                configuration.MacBootUnknownTargetArm64) &&
            HasIniValue(
                actual,
                "MacBoot",
                "LinuxGrubNetFileArm64",
                GetArm64GrubPath(configuration)) &&
            HasIniValue(
                actual,
                "Target:" + configuration.MacBootUnknownTargetArm64,
                "Architecture",
                "arm64");
    }

    /// <summary>
    /// Every header that matches the name switches the scan back into the section, so a key found
    /// in any repeated copy of the section counts. Lines before the first header are never matched.
    /// Keys match case-insensitively, and trimmed values must match exactly.
    /// </summary>
    private static bool HasIniValue(string text, string section, string key, string value)
    {
        bool inSection = false;
        foreach (string raw in text.Replace("\r\n", "\n").Split('\n'))
        {
            string line = raw.Trim();
            if (line.StartsWith("[", StringComparison.Ordinal) && line.EndsWith("]", StringComparison.Ordinal))
            {
                inSection = string.Equals(line[1..^1], section, StringComparison.OrdinalIgnoreCase);
                continue;
            }
            int equals = line.IndexOf('=');
            if (inSection && equals >= 0 &&
                string.Equals(line[..equals].Trim(), key, StringComparison.OrdinalIgnoreCase) &&
                string.Equals(line[(equals + 1)..].Trim(), value, StringComparison.Ordinal))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// A non-blank ConfigFile takes precedence over PortablePxeIniFileName. Fully qualified paths
    /// are used as given. Relative names are placed under RootPath once any ".." segment is ruled
    /// out.
    /// </summary>
    private static string GetIniPath(ZTDConfiguration configuration)
    {
        string name = string.IsNullOrWhiteSpace(configuration.ConfigFile)
            ? configuration.PortablePxeIniFileName
            : configuration.ConfigFile;
        if (Path.IsPathFullyQualified(name))
        {
            return Path.GetFullPath(name);
        }
        // Rejects paths that are rooted but not fully qualified, such as "\x.ini" or "C:x.ini" on
        // Windows, because their location depends on the current drive or directory.
        if (Path.IsPathRooted(name) || name.Split('/', '\\').Any(part => part == ".."))
        {
            throw new ArgumentException("A relative ConfigFile may not escape RootPath.");
        }
        return Path.GetFullPath(Path.Combine(configuration.RootPath, name));
    }

    private static string GetArm64GrubPath(ZTDConfiguration configuration)
    {
        return Path.Combine(
            configuration.RootPath,
            "runtime",
            "bootstrap-arm64",
            "portablepxe",
            configuration.Arm64LinuxGrubNetFileName);
    }

    /// <summary>
    /// Checks the file with EnsurePeFile for ARM64 first, then returns the digest as uppercase hex,
    /// the form written to LinuxGrubNetSha256Arm64.
    /// </summary>
    private static string ComputeSha256(string path)
    {
        ZTDBootAssetService.EnsurePeFile(path, requireArm64: true);
        using FileStream stream = File.OpenRead(path);
        return Convert.ToHexString(SHA256.HashData(stream));
    }

    /// <summary>
    /// Rejects anything with a slash, backslash or colon, and the names "." and "..". A name that
    /// passes stays inside the directory it is combined with. The extension check ignores case.
    /// </summary>
    private static void ValidateFileName(string? fileName, string extension, string parameterName)
    {
        if (string.IsNullOrWhiteSpace(fileName) ||
            fileName is "." or ".." ||
            fileName.Contains('/') ||
            fileName.Contains('\\') ||
            fileName.Contains(':') ||
            !fileName.EndsWith(extension, StringComparison.OrdinalIgnoreCase))
        {
            throw new ArgumentException("Expected a simple filename ending in " + extension, parameterName);
        }
    }

    /// <summary>
    /// The anchored pattern allows only ASCII letters, digits, dot, underscore and hyphen across
    /// the whole name. "default" and "shim" are refused in any case; "shim" is the value BuildIni
    /// writes for KnownTarget.
    /// </summary>
    private static void ValidateTargetName(string? target, string parameterName)
    {
        if (string.IsNullOrWhiteSpace(target) ||
            !Regex.IsMatch(target, @"\A[A-Za-z0-9._-]+\z") ||
            string.Equals(target, "default", StringComparison.OrdinalIgnoreCase) ||
            string.Equals(target, "shim", StringComparison.OrdinalIgnoreCase))
        {
            throw new ArgumentException("Invalid or reserved MacBoot target name.", parameterName);
        }
    }
}

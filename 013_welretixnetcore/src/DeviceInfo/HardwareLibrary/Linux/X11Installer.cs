/*
 * Makes sure an Xorg binary exists, installing it through the first package manager found when it
 * is missing. Each child process is started and waited on synchronously.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary.Linux
{
public static class X11Installer
{
    /// <summary>
    /// Throws when no package manager is found; with dryRun the command is only printed and true
    /// returned. After a real install only /usr/bin/Xorg counts, not the /usr/lib/xorg path checked
    /// first.
    /// </summary>
    public static bool EnsureInstalledAsync( bool dryRun = false)
    {
        if (File.Exists("/usr/bin/Xorg") || File.Exists("/usr/lib/xorg/Xorg"))
            return true; // already installed

        var cmd = BuildInstallCommandAsync();
        if (cmd is null) throw new InvalidOperationException("No supported package manager found.");

            Console.WriteLine($"About to run: {cmd.Value.file} {cmd.Value.args}");
        if (dryRun) return true;

        var (ok, log) = RunAsync(cmd.Value.file, cmd.Value.args);
        if (!ok)
        {
            Console.Error.WriteLine(log);
            return false;
        }

            // verify binary exists
            return File.Exists("/usr/bin/Xorg") ? true : false;
    }

    // -------- helpers --------
    private static (string file, string args)? BuildInstallCommandAsync()
    {
        // Managers are tried in a fixed order and the first found wins; apt-get goes through bash
        // because it chains update and install with &&.
        if (HasCmd("apt-get"))
            return ("bash", $"-lc \"apt-get update -y && apt-get install -y xorg\"");
        if (HasCmd("dnf"))
            return ("dnf", "install -y xorg-x11-server-Xorg");
        if (HasCmd("yum"))
            return ("yum", "install -y xorg-x11-server-Xorg");
        if (HasCmd("pacman"))
            return ("bash", $"-lc \"pacman --noconfirm -Syu xorg-server\"");
        if (HasCmd("zypper"))
            return ("zypper", "--non-interactive install xorg-x11-server");
        if (HasCmd("apk"))
            return ("apk", "add xorg-server");
        return null;
    }

    private static bool HasCmd(string name)
    {
        try
        {
            // command -v exits 0 only when the name resolves; failing to start bash also counts as
            // not found.
            var psi = new ProcessStartInfo("bash", $"-lc \"command -v {name}\"")
            {
                RedirectStandardOutput = true,
                UseShellExecute = false
            };
            using var p = Process.Start(psi)!;
            p.WaitForExit();
            return p.ExitCode == 0;
        }
        catch { return false; }
    }

    private static (bool ok, string output) RunAsync(string file, string args)
    {
        var psi = new ProcessStartInfo(file, args)
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false
        };
        using var p = Process.Start(psi)!;
        // Stderr is read in the background while stdout is read to its end.
        var errTask = p.StandardError.ReadToEndAsync();
        // Reading both pipes at once keeps the child from stalling on a full stderr pipe while
        // stdout is drained; the log is stdout followed by stderr.
        string outText = p.StandardOutput.ReadToEnd();
        string log = outText + errTask.Result;
        p.WaitForExit();
        return (p.ExitCode == 0, log);
    }
}
}

/*
 * Lists the machine's whole disks by running lsblk with JSON output, deserializing it into
 * LsblkRoot and converting each entry whose type is "disk" through HardDiscHelper.FromLsblk, so
 * partitions and other block devices are skipped.
 */
using welreTix.netcore;
using welreTix.netcore.DeviceInfo.HardwareLibrary;
using welreTix.netcore.DeviceInfo.HardwareLibrary.Linux;
using NLog;
using System.Diagnostics;
using System.Text.Json;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary.Linux
{
    public class LinuxDiscUtils
    {
        public static List<HardDisc> GetDiscs()
        {
            // -J makes lsblk print JSON, and -o limits the columns to name, size, type, model,
            // serial and the rotational flag.
            var rawJson = RunCommand("lsblk", "-J -o NAME,SIZE,TYPE,MODEL,SERIAL,ROTA");
            var root = JsonSerializer.Deserialize<LsblkRoot>(rawJson);

            var result = new List<HardDisc>();

            if (root?.blockdevices == null)
                return result;

            foreach (var dev in root.blockdevices)
            {
                if (dev.type != "disk")
                    continue;

                result.Add(HardDiscHelper.FromLsblk(dev));
            }
            return result;
        }

        private static string RunCommand(string file, string args)
        {
            var psi = new ProcessStartInfo();
            psi.FileName = file;
            psi.Arguments = args;
            psi.RedirectStandardOutput = true;
            psi.UseShellExecute = false;

            using var proc = Process.Start(psi);
            // Stdout is read to its end before the wait, so the returned text is the command's
            // complete output.
            var result = proc!.StandardOutput.ReadToEnd();
            proc.WaitForExit();

            return result;
        }
    }
}

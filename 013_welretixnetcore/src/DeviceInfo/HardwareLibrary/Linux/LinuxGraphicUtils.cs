using welreTix.netcore.DeviceInfo.HardwareLibrary;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text.Json;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary.Linux
{
    public static class LinuxGraphicUtils
    {
        public static List<GraphicModule> GetLinuxModule()
        {
            System.Console.WriteLine("GetLinuxModule | GraphicModule");

            var result = RunProcess("lshw", "-C display -json");

            if (string.IsNullOrWhiteSpace(result))
                return new List<GraphicModule>();

            List<LshwDisplay> displays;
            try
            {
                if (result.TrimStart().StartsWith("["))
                {
                    displays = JsonSerializer.Deserialize<List<LshwDisplay>>(result);
                }
                else
                {
                    var single = JsonSerializer.Deserialize<LshwDisplay>(result);
                    displays = new List<LshwDisplay> { single };
                }

                return Transform(displays);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Fehler beim Parsen von lshw JSON: " + ex.Message);
                return new List<GraphicModule>();
            }
        }

        private static List<GraphicModule> Transform(List<LshwDisplay> list)
        {
            List<GraphicModule> results = new List<GraphicModule>();
            foreach (var disp in list)
            {
                if (disp == null) continue;

                var name = disp.product ?? disp.description ?? "Unknown";
                var deviceId = disp.businfo ?? "";
                var driverName = (disp.configuration != null && disp.configuration.TryGetValue("driver", out var d)) ? d : "";
                var driverVersion = (disp.configuration != null && disp.configuration.TryGetValue("driverversion", out var dv)) ? dv : "";

                GraphicModule result = new GraphicModule()
                {
                    Name = name,
                    DeviceId = deviceId,
                    InstalledDrivers = driverName,
                    DriverVersion = driverVersion,
                    AdapterRam = disp.size ?? 0,
                    DriverLastUpdateTime = DateTime.MinValue
                };

                results.Add(result);
            }
            return results;
        }

        private static string RunProcess(string file, string args)
        {
            try
            {
                var psi = new ProcessStartInfo
                {
                    FileName = file,
                    Arguments = args,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    UseShellExecute = false
                };

                using var p = Process.Start(psi);
                var stdout = p.StandardOutput.ReadToEnd();
                var stderr = p.StandardError.ReadToEnd();
                p.WaitForExit();

                if (!string.IsNullOrWhiteSpace(stderr))
                    System.Console.WriteLine("Fehler bei " + file + ": " + stderr);

                return stdout;
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Prozessfehler: " + ex.Message);
                return string.Empty;
            }
        }

        // POCO for lshw JSON output (partial)
        private class LshwDisplay
        {
            public string description { get; set; }
            public string product { get; set; }
            public string vendor { get; set; }
            public string businfo { get; set; }
            public long? size { get; set; } // VRAM in bytes (sometimes)
            public Dictionary<string, string> configuration { get; set; }
        }
    }
}

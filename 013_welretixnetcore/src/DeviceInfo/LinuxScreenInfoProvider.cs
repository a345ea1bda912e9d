/*
 * Builds the list of attached monitors on Linux in two passes. GetAllScreensData first lists the
 * EDID files under /sys/class/drm through a shell glob. It decodes manufacturer, product code,
 * serial and name from each file and creates one DTO per file, with zero resolution and a default
 * orientation, scaling and primary flag. It then runs xrandr --verbose, and ParseXrandrOutput
 * walks that output line by line. That parser matches each connected output to an EDID-based DTO
 * by connector name, or adds a new DTO, and fills in resolution, orientation, primary flag,
 * scaling and refresh rate. Failures are logged, and the method returns whatever it has collected
 * instead of throwing.
 */
using welreTix.netcore;
using welreTix.netcore.Data;
using welreTix.netcore.Enum;
using welreTix.netcore.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.IO;
using System.Text;
using NLog;


namespace welreTix.netcore.DeviceInfo
{
    public class LinuxScreenInfoProvider : IScreenInfoProvider
    {
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();

        public List<NewDeviceScreenDto> GetAllScreensData()
        {
            var screenList = new List<NewDeviceScreenDto>();

            try
            {
                _logger.Info("Starte Monitor-Erkennung (Linux)...");

                // 1. EDID über ls -1 ermitteln (deutlich schneller als Wildcard-Reads)
                var edidFiles = FindEdidFilesFast();
                _logger.Info($"Gefundene EDID-Dateien: {edidFiles.Count}");

                foreach (var file in edidFiles)
                {
                    try
                    {
                        // Each file is read inside its own try, so one unreadable or malformed
                        // EDID is logged and skipped without losing the others.
                        byte[] edid = File.ReadAllBytes(file);
                        if (edid.Length == 0)
                        {
                            _logger.Warn("EDID-Datei leer: " + file);
                            continue;
                        }

                        // ParseEdid indexes bytes up to offset 111 directly, so an array shorter
                        // than that throws here and lands in the catch below.
                        var (manufacturer, model, serial, monitorName) = ParseEdid(edid);

                        // SerialName is the EDID file's directory name, for example
                        // "card0-HDMI-A-1" for /sys/class/drm/card0-HDMI-A-1/edid, and
                        // ParseXrandrOutput later matches connector names against it.
                        var screen = new NewDeviceScreenDto
                        {
                            DeviceGuid = GlobalData.DeviceId,
                            SerialName = Path.GetFileName(Path.GetDirectoryName(file)),
                            Serial = serial ?? "Unknown",
                            MonitorName = monitorName ?? "Unknown",
                            MonitorManufacturer = manufacturer ?? "Unknown",
                            MonitorModel = model ?? "Unknown",
                            ResolutionX = 0,
                            ResolutionY = 0,
                            Frequency = 0,
                            Availability = true,
                            Orientation = DisplayOrientation.Horizontal,
                            Scaling = 1.0,
                            IsPrimary = false
                        };

                        _logger.Info($"Monitor via EDID erkannt: {screen.MonitorManufacturer} {screen.MonitorModel}, Name={screen.MonitorName}, Serial={screen.Serial}");
                        screenList.Add(screen);
                    }
                    catch (Exception ex)
                    {
                        _logger.Error(ex, "Fehler beim Auslesen von " + file);
                    }
                }

                // 2. Falls nichts gefunden, Warnung
                if (!screenList.Any())
                {
                    _logger.Warn("Keine Monitore über EDID erkannt.");
                }

                // 3. Zusätzlich über xrandr Daten anreichern (DPI, Orientation, Primary, Frequency …)
                try
                {
                    _logger.Debug("Starte Abfrage von xrandr --verbose...");
                    // xrandr runs even when no EDID was found, because outputs seen only by xrandr
                    // are added as new entries.
                    var proc = System.Diagnostics.Process.Start(new ProcessStartInfo
                    {
                        FileName = "xrandr",
                        Arguments = "--verbose",
                        RedirectStandardOutput = true,
                        RedirectStandardError = true,
                        UseShellExecute = false
                    });

                    string output = proc.StandardOutput.ReadToEnd();
                    string error = proc.StandardError.ReadToEnd();
                    proc.WaitForExit();

                    _logger.Debug($"xrandr ExitCode={proc.ExitCode}");
                    if (!string.IsNullOrWhiteSpace(error))
                    {
                        _logger.Warn("xrandr STDERR: " + error);
                    }

                    // Only non-blank output is parsed; an exception, such as xrandr not being
                    // installed, skips just this enrichment step.
                    if (!string.IsNullOrWhiteSpace(output))
                    {
                        _logger.Info("xrandr-Ausgabe erfolgreich erhalten.");
                        ParseXrandrOutput(output, screenList);
                    }
                    else
                    {
                        _logger.Warn("xrandr hat keine Ausgabe geliefert.");
                    }
                }
                catch (Exception ex)
                {
                    _logger.Warn(ex, "Konnte xrandr nicht ausführen.");
                }

                _logger.Info($"Monitor-Erkennung abgeschlossen. Gefundene Monitore gesamt: {screenList.Count}");
            }
            catch (Exception ex)
            {
                // Anything that escapes the inner handlers is logged, and the partly filled list
                // is still returned.
                _logger.Error(ex, "Schwerer Fehler in LinuxScreenInfoProvider.GetAllScreensData");
            }

            return screenList;
        }

        /// <summary>
        /// Findet alle EDID-Dateien schnell über ls (statt Wildcard-Read).
        /// </summary>
        private List<string> FindEdidFilesFast()
        {
            var files = new List<string>();
            try
            {
                // The command runs through bash so the shell expands the card* glob; errors are
                // sent to /dev/null, so no match gives empty output and an empty list.
                var proc = System.Diagnostics.Process.Start(new ProcessStartInfo
                {
                    FileName = "bash",
                    Arguments = "-c \"ls -1 /sys/class/drm/card*/edid 2>/dev/null\"",
                    RedirectStandardOutput = true,
                    UseShellExecute = false
                });

                string output = proc.StandardOutput.ReadToEnd();
                proc.WaitForExit();

                foreach (var line in output.Split('\n', StringSplitOptions.RemoveEmptyEntries))
                {
                    // One path per line, trimmed of stray whitespace.
                    files.Add(line.Trim());
                }
            }
            catch (Exception ex)
            {
                _logger.Warn(ex, "Fehler bei der EDID-Suche mit ls");
            }
            return files;
        }

        private void ParseXrandrOutput(string output, List<NewDeviceScreenDto> screens)
        {
            var lines = output.Split('\n');
            // Set by each connected header line and kept for the mode lines that follow it, until
            // the next header.
            NewDeviceScreenDto currentScreen = null;
            // Marks that the last matching mode line was the "*current" one, so the next "v:" line
            // supplies the refresh rate.
            bool currentModeActive = false;

            foreach (var line in lines)
            {
                if (line.Contains(" connected"))
                {
                    string connector = line.Trim().Split(' ')[0]; // z.B. HDMI-1
                    // Connector "HDMI-1" becomes "HDMI-A-1" and so matches "card0-HDMI-A-1"; the
                    // second test matches names such as "card0-eDP-1" for "eDP-1"; the third
                    // matches an entry added earlier under the bare connector name.
                    currentScreen = screens.FirstOrDefault(s =>
                        s.SerialName.EndsWith(connector.Replace("-", "-A-"), StringComparison.OrdinalIgnoreCase) ||
                        s.SerialName.EndsWith("-" + connector, StringComparison.OrdinalIgnoreCase) ||
                        s.SerialName.Equals(connector, StringComparison.OrdinalIgnoreCase));

                    // Outputs without a matching EDID file still get an entry, with Unknown
                    // identity fields.
                    if (currentScreen == null)
                    {
                        currentScreen = new NewDeviceScreenDto
                        {
                            DeviceGuid = GlobalData.DeviceId,
                            SerialName = connector,
                            Serial = "Unknown",
                            MonitorName = "Unknown",
                            MonitorManufacturer = "Unknown",
                            MonitorModel = "Unknown",
                            Availability = true
                        };
                        screens.Add(currentScreen);
                    }

                    // The primary flag is recomputed from every header line, so it is set only for
                    // the output xrandr marks as primary.
                    currentScreen.IsPrimary = line.Contains(" primary");
                    _logger.Debug($"Monitor {currentScreen.MonitorName}: Connector={connector}, Primary={currentScreen.IsPrimary}");

                    // Aktive Auflösung
                    var parts = line.Split(' ');
                    // The first token containing both 'x' and '+' is the geometry: "1920x1080+0+0"
                    // gives 1920 by 1080, and a result taller than it is wide is marked Vertical.
                    var resToken = parts.FirstOrDefault(p => p.Contains("x") && p.Contains("+"));
                    if (resToken != null)
                    {
                        var resPart = resToken.Split('+')[0];
                        var dims = resPart.Split('x');
                        if (dims.Length == 2 &&
                            int.TryParse(dims[0], out int resX) &&
                            int.TryParse(dims[1], out int resY))
                        {
                            currentScreen.ResolutionX = resX;
                            currentScreen.ResolutionY = resY;
                            currentScreen.Orientation = resY > resX ? DisplayOrientation.Vertical : DisplayOrientation.Horizontal;
                            _logger.Debug($"Monitor {currentScreen.MonitorName}: Aktive Auflösung {resX}x{resY}");
                        }
                    }

                    // Physische Größe
                    var sizeMatch = System.Text.RegularExpressions.Regex.Match(line, @"(\d+)mm x (\d+)mm");
                    if (sizeMatch.Success &&
                        int.TryParse(sizeMatch.Groups[1].Value, out int widthMm) &&
                        int.TryParse(sizeMatch.Groups[2].Value, out int heightMm) &&
                        widthMm > 0 && heightMm > 0)
                    {
                        // Horizontal DPI from the physical width: 1920 pixels over 527 mm (20.75
                        // inches) is about 92.5 DPI, and 92.5 / 96 rounds to a scaling of 0.96. It
                        // uses whatever ResolutionX is stored at this point.
                        double dpiX = currentScreen.ResolutionX / (widthMm / 25.4);
                        currentScreen.Scaling = Math.Round(dpiX / 96.0, 2);
                        _logger.Debug($"Monitor {currentScreen.MonitorName}: DPI={dpiX:F1}, Scaling={currentScreen.Scaling}");
                    }
                }
                else if (currentScreen != null && line.TrimStart().StartsWith($"{currentScreen.ResolutionX}x{currentScreen.ResolutionY}"))
                {
                    // Mode lines are recognised because they start with the stored resolution, so
                    // only modes of that size are examined; header lines never reach this branch
                    // because of the else.
                    var parts = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    currentModeActive = line.Contains("*current");
                    // If the second token carries '*', that token is the rate itself: "60.00*+"
                    // gives 60.
                    if (parts.Length > 1 && parts[1].Contains("*"))
                    {
                        if (double.TryParse(parts[1].Trim('*', '+'), System.Globalization.NumberStyles.Any,
                                            System.Globalization.CultureInfo.InvariantCulture, out double refresh))
                        {
                            currentScreen.Frequency = (int)Math.Round(refresh);
                            _logger.Debug($"Monitor {currentScreen.MonitorName}: Frequenz {refresh} Hz");
                        }
                    }
                }
                else if (currentScreen != null && currentModeActive && line.TrimStart().StartsWith("v:"))
                {
                    // The flag is cleared so only one "v:" line is read per current mode; its last
                    // token, for example "59.95Hz", gives 60.
                    currentModeActive = false;
                    var vParts = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    if (double.TryParse(vParts[vParts.Length - 1].Replace("Hz", ""), System.Globalization.NumberStyles.Any,
                                        System.Globalization.CultureInfo.InvariantCulture, out double vRefresh))
                    {
                        currentScreen.Frequency = (int)Math.Round(vRefresh);
                        _logger.Debug($"Monitor {currentScreen.MonitorName}: Frequenz {vRefresh} Hz");
                    }
                }
            }
        }

        private (string manufacturer, string model, string serial, string monitorName) ParseEdid(byte[] edid)
        {
            // Bytes 8 and 9 are combined high byte first into the packed manufacturer code.
            string manufacturer = DecodeManufacturer((ushort)((edid[8] << 8) | edid[9]));
            // The product code is printed high byte first, so byte 10 = 0x34 and byte 11 = 0x12
            // give "0x1234".
            string model = $"0x{edid[11]:X2}{edid[10]:X2}";
            string serial = null;
            string monitorName = "Unknown";

            // Scans the four 18-byte descriptor blocks at offsets 54, 72, 90 and 108. A block
            // whose first byte is 0 is read as text when its tag at offset 3 is 0xFC (name) or
            // 0xFF (serial), taking 13 bytes from offset 5 and trimming NULs and spaces.
            for (int i = 54; i <= 108; i += 18)
            {
                if (edid[i] == 0 && edid[i + 3] == 0xFC)
                {
                    monitorName = Encoding.ASCII.GetString(edid.Skip(i + 5).Take(13).ToArray()).Trim('\0', ' ');
                }
                if (edid[i] == 0 && edid[i + 3] == 0xFF)
                {
                    serial = Encoding.ASCII.GetString(edid.Skip(i + 5).Take(13).ToArray()).Trim('\0', ' ');
                }
            }

            if (string.IsNullOrWhiteSpace(serial))
            {
                // Without a text serial, bytes 12 to 15 are read as a number, and the values 0 and
                // 0x01010101 both fall back to "Unknown".
                uint numSerial = BitConverter.ToUInt32(edid, 12);
                serial = (numSerial != 0x00000000 && numSerial != 0x01010101) ? numSerial.ToString() : "Unknown";
            }

            return (manufacturer, model, serial, monitorName);
        }

        /// <summary>
        /// Splits the code into three 5-bit fields, from high to low, and adds 64 to each so that 1
        /// becomes 'A'; code 0x0443 (fields 1, 2, 3) gives "ABC", and bit 15 is ignored.
        /// </summary>
        private string DecodeManufacturer(ushort code)
        {
            return new string(new char[]
            {
                (char)(((code >> 10) & 0x1F) + 64),
                (char)(((code >> 5) & 0x1F) + 64),
                (char)((code & 0x1F) + 64)
            });
        }
    }
}

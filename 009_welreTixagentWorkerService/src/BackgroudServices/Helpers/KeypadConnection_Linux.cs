/*
 * Reads raw reports from a HID keypad through a hidraw device node. IsKeypadConnected finds the
 * node by matching its sysfs uevent entries, and RunKeypadScriptAsync clears the shared 8-byte
 * buffer, does one read through RunVaydeerKeypadReaderAsync and returns the first key code. Every
 * read goes through the static _keypadFilestream, which this class never opens, so it must be set
 * before Start or the reader runs. If it is null, Start logs the exception through its outer
 * catch, while the reader methods let it reach the caller.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace welreTix.agent_WorkerService.BackgroudServices.Helpers
{
    public class KeypadConnection_Linux : IKeypadConnection
    {
        private readonly ILogger<KeypadConnection_Linux> _logger;

        internal bool isFullConnected;
        internal bool isDisconnected;
        internal bool isRunning;
        /// <summary>
        /// Eight bytes, the size of a standard HID keyboard report: modifier byte, reserved byte,
        /// then up to six key codes. Each read overwrites it from index 0.
        /// </summary>
        internal byte[] buffer = new byte[8];
        public string keypadFilepath;

        /// <summary>
        /// Static, so every instance reads from the same stream.
        /// </summary>
        internal static FileStream _keypadFilestream;

        public KeypadConnection_Linux(ILogger<KeypadConnection_Linux> logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Only sets the flag; the stream is neither closed nor reset.
        /// </summary>
        public void ClearController()
        {
            isDisconnected = true;
        }

        public bool IsDisconnected()
        {
            return isDisconnected;
        }

        public bool IsRunning()
        {
            return isRunning;
        }

        public bool IsFullConnected() { return isFullConnected; }


        /// <summary>
        /// Does a single read and logs the bytes; it does not loop or return the key.
        /// </summary>
        public async Task Start(bool test)
        {
            try
            {
                _logger.LogInformation("Globaler Tastatur-Listener gestartet");
                try
                {
                    _logger.LogInformation("before bytesread");
                    // 3️⃣ Eingabedaten empfangen
                    int bytesRead = await _keypadFilestream.ReadAsync(buffer, 0, buffer.Length);
                    _logger.LogInformation("bytesread " + bytesRead);

                    if (bytesRead > 0)
                    {
                        // All eight bytes are logged even after a shorter read, so bytes past
                        // bytesRead still hold earlier content.
                        for (int i = 0; i < buffer.Length; i++)
                        {
                            _logger.LogInformation($"buffer[{i}] = {buffer[i]}");
                        }
                    }
                }
                catch (UnauthorizedAccessException)
                {
                    _logger.LogInformation("🚫 Zugriff verweigert. Starte das Programm mit sudo oder setze die Berechtigungen für /dev/hidraw*.");
                }
                catch (IOException ex)
                {
                    _logger.LogInformation("❌ Fehler beim Lesen vom Gerät: " + ex.Message);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("Start KeyHook: " + ex?.ToString());
            }
        }

        public async Task RunVaydeerKeypadReaderAsync()
        {
            try
            {
                _logger.LogInformation("before bytesread");
                // 3️⃣ Eingabedaten empfangen
                int bytesRead = await _keypadFilestream.ReadAsync(buffer, 0, buffer.Length);
                _logger.LogInformation("bytesread " + bytesRead);

                if (bytesRead > 0)
                {
                    for (int i = 0; i < buffer.Length; i++)
                    {
                        _logger.LogInformation($"buffer[{i}] = {buffer[i]}");
                    }
                }
            }
            catch (UnauthorizedAccessException)
            {
                _logger.LogInformation("🚫 Zugriff verweigert. Starte das Programm mit sudo oder setze die Berechtigungen für /dev/hidraw*.");
            }
            catch (IOException ex)
            {
                _logger.LogInformation("❌ Fehler beim Lesen vom Gerät: " + ex.Message);
            }
        }

        /// <summary>
        /// Runs the keypad reader once and gives the first key code of the report read (byte 2 of
        /// a keyboard report), 0 when no key came.
        /// </summary>
        public async Task<int> RunKeypadScriptAsync()
        {
            // Clearing first makes a failed or short read return 0 rather than the previous key.
            // For example, a report 00 00 1E 00 00 00 00 00 returns 30.
            Array.Clear(buffer);
            await RunVaydeerKeypadReaderAsync();
            return buffer[2];
        }

        public string IsKeypadConnected()
        {
            // The first node found whose uevent has HID_NAME containing "Vaydeer" and HID_PHYS
            // containing "input2" is returned. Nodes without a readable uevent file are skipped,
            // and null means no match.
            string[] hidrawDevices = Directory.GetFiles("/dev", "hidraw*");
            foreach (var device in hidrawDevices)
            {
                string deviceName = Path.GetFileName(device); // z. B. hidraw0, hidraw1
                string ueventPath = $"/sys/class/hidraw/{deviceName}/device/uevent";

                if (File.Exists(ueventPath))
                {
                    string[] lines = File.ReadAllLines(ueventPath);
                    bool isVaydeer = lines.Any(l => l.StartsWith("HID_NAME=") && l.Contains("Vaydeer"));
                    bool isInput2 = lines.Any(l => l.StartsWith("HID_PHYS=") && l.Contains("input2"));

                    if (isVaydeer && isInput2)
                    {
                        _logger.LogInformation("HIDRAW_PATH = " + device);
                        return device;
                    }
                }
            }
            return null;
        }
    }
}

using welreTix.userSessionHelper.Data;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace welreTix.userSessionHelper.Controller
{
    /// <summary>
    /// Reads the monitors attached to the desktop of this session: one entry per display adapter
    /// output with a monitor, its current mode from EnumDisplaySettings, its scaling from the
    /// monitor DPI and its identity from the EDID the monitor driver keeps in the registry.
    /// </summary>
    public static class MonitorFetcher
    {
        private const int ENUM_CURRENT_SETTINGS = -1;
        private const int DISPLAY_DEVICE_ATTACHED_TO_DESKTOP = 0x1;
        private const int DISPLAY_DEVICE_PRIMARY_DEVICE = 0x4;
        private const int DISPLAY_DEVICE_ACTIVE = 0x1;
        private const int MONITOR_DEFAULTTONEAREST = 2;
        private const int MDT_EFFECTIVE_DPI = 0;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct DISPLAY_DEVICE
        {
            public int cb;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string DeviceName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string DeviceString;
            public int StateFlags;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string DeviceID;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string DeviceKey;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct POINT
        {
            public int X;
            public int Y;
        }

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern bool EnumDisplayDevices(string lpDevice, int iDevNum, ref DISPLAY_DEVICE lpDisplayDevice, int dwFlags);

        [DllImport("user32.dll")]
        private static extern IntPtr SetProcessDpiAwarenessContext(IntPtr value);

        [DllImport("user32.dll")]
        private static extern IntPtr MonitorFromPoint(POINT pt, int dwFlags);

        [DllImport("shcore.dll")]
        private static extern int GetDpiForMonitor(IntPtr hmonitor, int dpiType, out uint dpiX, out uint dpiY);

        /// <summary>
        /// Per-monitor DPI awareness (V2), so EnumDisplaySettings and GetDpiForMonitor give the
        /// real pixels and the real DPI instead of the scaled values.
        /// </summary>
        public static void EnableDpiAwareness()
        {
            SetProcessDpiAwarenessContext(new IntPtr(-4));
        }

        public static List<NewDeviceScreenDto> GetAllScreensData()
        {
            List<NewDeviceScreenDto> screens = new List<NewDeviceScreenDto>();

            DISPLAY_DEVICE adapter = new DISPLAY_DEVICE();
            adapter.cb = Marshal.SizeOf(adapter);
            for (int adapterIndex = 0; EnumDisplayDevices(null, adapterIndex, ref adapter, 0); adapterIndex++)
            {
                if ((adapter.StateFlags & DISPLAY_DEVICE_ATTACHED_TO_DESKTOP) != 0)
                {
                    DEVMODE mode = new DEVMODE();
                    mode.dmSize = (short)Marshal.SizeOf(typeof(DEVMODE));
                    bool hasMode = ScreenDataController.EnumDisplaySettings(adapter.DeviceName, ENUM_CURRENT_SETTINGS, ref mode);

                    DISPLAY_DEVICE monitor = new DISPLAY_DEVICE();
                    monitor.cb = Marshal.SizeOf(monitor);
                    for (int monitorIndex = 0; EnumDisplayDevices(adapter.DeviceName, monitorIndex, ref monitor, 0); monitorIndex++)
                    {
                        NewDeviceScreenDto screen = new NewDeviceScreenDto
                        {
                            SerialName = adapter.DeviceName,
                            Serial = "Unknown",
                            MonitorName = monitor.DeviceString,
                            MonitorModel = "Unknown",
                            MonitorManufacturer = "Unknown",
                            Availability = (monitor.StateFlags & DISPLAY_DEVICE_ACTIVE) != 0,
                            IsPrimary = (adapter.StateFlags & DISPLAY_DEVICE_PRIMARY_DEVICE) != 0,
                            Scaling = 1.0
                        };

                        if (hasMode)
                        {
                            screen.ResolutionX = mode.dmPelsWidth;
                            screen.ResolutionY = mode.dmPelsHeight;
                            screen.Frequency = mode.dmDisplayFrequency;
                            // DMDO_DEFAULT, DMDO_90, DMDO_180, DMDO_270 in the enum's order.
                            screen.Orientation = (DisplayOrientation)mode.dmDisplayOrientation;

                            IntPtr hMonitor = MonitorFromPoint(new POINT { X = mode.dmPositionX, Y = mode.dmPositionY }, MONITOR_DEFAULTTONEAREST);
                            if (GetDpiForMonitor(hMonitor, MDT_EFFECTIVE_DPI, out uint dpiX, out uint dpiY) == 0)
                            {
                                screen.Scaling = Math.Round(dpiX / 96.0, 2);
                            }
                        }

                        ReadEdid(monitor.DeviceID, screen);
                        screens.Add(screen);
                        monitor.cb = Marshal.SizeOf(monitor);
                    }
                }
                adapter.cb = Marshal.SizeOf(adapter);
            }

            return screens;
        }

        /// <summary>
        /// The monitor's DeviceID reads "MONITOR\DEL4123\{driver key}"; its EDID lies under
        /// Enum\DISPLAY\DEL4123\(instance)\Device Parameters, in the instance whose Driver value
        /// is that driver key.
        /// </summary>
        private static void ReadEdid(string deviceId, NewDeviceScreenDto screen)
        {
            string[] idParts = (deviceId ?? string.Empty).Split('\\');
            if (idParts.Length < 3)
            {
                return;
            }

            using (RegistryKey displayKey = Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Enum\\DISPLAY\\" + idParts[1]))
            {
                if (displayKey == null)
                {
                    return;
                }

                string driverKey = string.Join("\\", idParts.Skip(2));
                foreach (string instanceName in displayKey.GetSubKeyNames())
                {
                    using (RegistryKey instanceKey = displayKey.OpenSubKey(instanceName))
                    {
                        if (!string.Equals(instanceKey?.GetValue("Driver") as string, driverKey, StringComparison.OrdinalIgnoreCase))
                        {
                            continue;
                        }

                        using (RegistryKey parameterKey = instanceKey.OpenSubKey("Device Parameters"))
                        {
                            if (parameterKey?.GetValue("EDID") is byte[] edid && edid.Length >= 128)
                            {
                                ParseEdid(edid, screen);
                            }
                        }
                        return;
                    }
                }
            }
        }

        private static void ParseEdid(byte[] edid, NewDeviceScreenDto screen)
        {
            ushort code = (ushort)((edid[8] << 8) | edid[9]);
            screen.MonitorManufacturer = new string(new char[]
            {
                (char)(((code >> 10) & 0x1F) + 64),
                (char)(((code >> 5) & 0x1F) + 64),
                (char)((code & 0x1F) + 64)
            });
            screen.MonitorModel = $"0x{edid[11]:X2}{edid[10]:X2}";

            string serial = null;
            for (int i = 54; i <= 108; i += 18)
            {
                if (edid[i] == 0 && edid[i + 3] == 0xFC)
                {
                    screen.MonitorName = Encoding.ASCII.GetString(edid, i + 5, 13).Trim('\0', ' ', '\n');
                }
                if (edid[i] == 0 && edid[i + 3] == 0xFF)
                {
                    serial = Encoding.ASCII.GetString(edid, i + 5, 13).Trim('\0', ' ', '\n');
                }
            }

            if (string.IsNullOrWhiteSpace(serial))
            {
                uint numSerial = BitConverter.ToUInt32(edid, 12);
                serial = (numSerial != 0x00000000 && numSerial != 0x01010101) ? numSerial.ToString() : "Unknown";
            }
            screen.Serial = serial;
        }
    }
}

using System.IO;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary.Linux
{
    /// <summary>
    /// Each getter returns the first line of one file under /sys/class/dmi/id, or null when the
    /// value cannot be read, so callers must handle null.
    /// </summary>
    public static class SMBiosLinux
    {
        /// <summary>
        /// Helper: Versucht eine Sysfs-Datei oder einen SMBios-Eintrag zu lesen.
        /// </summary>
        /// <param name="path">Der Pfad zur Datei.</param>
        /// <returns>Der Dateiinhalt als String oder null bei Fehlern.</returns>
        private static string ReadSysFS(string path)
        {
            // Any exception becomes null, so no getter ever throws.
            try
            {
                // File.Exists can be true for a file the process may not read; opening it then
                // throws, and the catch returns null.
                if (File.Exists(path))
                {
                    using (var reader = new StreamReader(path))
                    {
                        // ReadLine drops the trailing newline that sysfs values end with, and
                        // returns null for an empty file.
                        return reader.ReadLine();
                    }
                }

                return null;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Liest den Chassis-Typ (z.B. 3=Desktop).
        /// </summary>
        public static string GetChassisBootState() => ReadSysFS("/sys/class/dmi/id/chassis_type");

        /// <summary>
        /// Liest den Hersteller der Hauptplatine.
        /// </summary>
        public static string GetBoardVendor() => ReadSysFS("/sys/class/dmi/id/board_vendor");

        /// <summary>
        /// Liest den Namen der Hauptplatine.
        /// </summary>
        public static string GetBoardName() => ReadSysFS("/sys/class/dmi/id/board_name");

        /// <summary>
        /// Liest die Version der Hauptplatine.
        /// </summary>
        public static string GetBoardVersion() => ReadSysFS("/sys/class/dmi/id/board_version");

        /// <summary>
        /// Liest den Hersteller des Systems (OEM).
        /// </summary>
        public static string GetSystemVendor() => ReadSysFS("/sys/class/dmi/id/sys_vendor");

        /// <summary>
        /// Liest den Hersteller des BIOS.
        /// </summary>
        public static string GetBiosVendor() => ReadSysFS("/sys/class/dmi/id/bios_vendor");

        /// <summary>
        /// Liest die Version des BIOS.
        /// </summary>
        public static string GetBiosVersion() => ReadSysFS("/sys/class/dmi/id/bios_version");

        /// <summary>
        /// Liest das Release des BIOS.
        /// </summary>
        public static string GetBiosRelease() => ReadSysFS("/sys/class/dmi/id/bios_release");

        /// <summary>
        /// Liest das Datum des BIOS.
        /// </summary>
        public static string GetBiosDate() => ReadSysFS("/sys/class/dmi/id/bios_date");

        /// <summary>
        /// Liest den Produktnamen des Systems.
        /// </summary>
        public static string GetProductName() => ReadSysFS("/sys/class/dmi/id/product_name");

        /// <summary>
        /// Liest den Produktfamilienname des Systems.
        /// </summary>
        public static string GetProductFamily() => ReadSysFS("/sys/class/dmi/id/product_family");

        public static string GetProductVersion() => ReadSysFS("/sys/class/dmi/id/product_version");

        /// <summary>
        /// When the serial cannot be read, this returns null rather than throwing.
        /// </summary>
        public static string GetProductSerial() => ReadSysFS("/sys/class/dmi/id/product_serial");
    }
}

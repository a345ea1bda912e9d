using System;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary.Linux.Readers
{
    /// <summary>
    /// Describes one drive reported as added. Size, StartDrive and the other text fields are stored
    /// as free text without parsing.
    /// </summary>
    public class AtaDeviceAdded
    {
        /// <summary>
        /// Size
        /// </summary>
        public string Size { get; set; }
        /// <summary>
        /// Drive mounting temp
        /// </summary>
        public string StartDrive { get; set; }
        /// <summary>
        /// Indicates which time inaguration was before
        /// </summary>
        public DateTime InagurationTime { get; set; }
        /// <summary>
        /// Model of hard drive
        /// </summary>
        public string Model { get; set; }
        /// <summary>
        /// Manufacturer of device
        /// </summary>
        public string Manufacturer { get; set; }
        /// <summary>
        /// Serial of HardDrive
        /// </summary>
        public string Serial { get; set; }
        /// <summary>
        /// Is solid state drive or mechanical
        /// </summary>
        public Boolean IsSSD { get; set; }

        /// <summary>
        /// Position is never set or read within this class.
        /// </summary>
        public int Position { get; set; }
    }
}

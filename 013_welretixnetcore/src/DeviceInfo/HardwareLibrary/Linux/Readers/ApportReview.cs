/*
 * Bundles the ATA drives reported as added with the connected USB devices as two lists, either
 * created empty or taken from the caller.
 */
using welreTix.netcore.Data;
using System.Collections.Generic;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary.Linux.Readers
{
    public class ApportReview
    {
        /// <summary>
        /// Returns add hard drive information
        /// </summary>
        public List<AtaDeviceAdded> DeviceAdded { get; set; }
        /// <summary>
        /// Returns connected usb devices information
        /// </summary>
        public List<UsbDeviceDataDto> ConnectedDevices { get; set; }

        internal ApportReview()
        {
            ConnectedDevices = new List<UsbDeviceDataDto>();
            DeviceAdded = new List<AtaDeviceAdded>();
        }

        internal ApportReview(List<AtaDeviceAdded> deviceAdded, List<UsbDeviceDataDto> connectedDevices)
        {
            // Assigns the caller's lists directly, so null stays null and later changes to them
            // show through here.
            DeviceAdded = deviceAdded;
            ConnectedDevices = connectedDevices;
        }
    }
}

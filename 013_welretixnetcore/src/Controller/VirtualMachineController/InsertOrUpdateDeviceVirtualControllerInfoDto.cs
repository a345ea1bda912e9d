/*
 * Carries one device's VM controller record to the database: device id, controller presence and
 * type, and the machine list as JSON.
 */
using System;

namespace welreTix.netcore.Controller.VirtualMachineController
{
    public class InsertOrUpdateDeviceVirtualControllerInfoDto
    {
        public Guid DeviceId { get; set; }
        public bool HasVirtualDeviceController { get; set; }
        public string? VirtualDeviceControllerInfoJson { get; set; }
        public VirtualDeviceControllerType VirtualDeviceControllerType { get; set; }
    }
}

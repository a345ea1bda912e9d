/*
 * Groups enumerated USB devices under recognised hubs and turns the largest group into
 * DeviceUsbClass records. Each device goes through IsBaggage. A device accepted by
 * UsbBaggage.InitDevice starts a new group unless an equal group already exists. Any other device
 * is offered to every existing group, and a group keeps it only if it sits under that group's hub
 * location. GetDevices runs after all devices have been offered.
 */
using welreTix.Support.UsbHub.LibUsb;

namespace welreTix.Support.UsbHub;

internal class HubInfo {
    public List<UsbBaggage> Baggages { get; set; } = [];

    public void IsBaggage(UsbDevice dev) {
        UsbBaggage newBaggage = new();
        if (newBaggage.InitDevice(dev)) {
            if (!ContainBaggage(dev)) Baggages.Add(newBaggage);
            return;
        }
        foreach (UsbBaggage pk in Baggages) pk.AddDevice(dev);
    }

    internal List<DeviceUsbClass> GetDevices() {
        // Uses the first group with the most devices; for example, group counts of 3, 5 and 5 pick
        // the second group.
        return Baggages
            .FirstOrDefault(y => y.Devices.Count == Baggages.Max(a => a.Devices.Count)).Devices
            .Select(y => new DeviceUsbClass {
                SerialNumber = y.Info?.SerialNumber,
                DeviceClass = (ClassCode)y.Info.DeviceClass,
                DeviceProtocol = y.Info.DeviceProtocol,
                DeviceSubClass = y.Info.DeviceSubClass,
            
                IsOnLoad = (y.ActiveConfigDescriptor?.MaxPower ?? null) > 0,
                LocationId = y.LocationId.ToString(),
                Manufacturer = y.Info.Manufacturer ?? y.Info.TrueManufacture,
                Product = y.Info.Product ?? y.Info.TrueProduct,
                ProductId = y.ProductId,
                VendorId = y.VendorId
            
            }).ToList();
    }

    private bool ContainBaggage(UsbDevice dev) {
        return Baggages.Any(c => c.IsSame(dev));
    }
}

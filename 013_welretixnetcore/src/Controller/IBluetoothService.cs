/*
 * D-Bus proxy for a GATT service that exposes its UUID and looks up characteristics by UUID.
 */
using System.Threading.Tasks;
using Tmds.DBus;

namespace welreTix.netcore.Controller;

[DBusInterface("org.bluez.GattService1")]
interface IBluetoothService : IDBusObject
{
    string UUID { get; }
    Task<IBluetoothCharacteristic> GetCharacteristicAsync(string uuid);
}

/*
 * D-Bus proxy for a BlueZ device with connect and disconnect, service discovery, address and name.
 */
using System.Threading.Tasks;
using Tmds.DBus;

namespace welreTix.netcore.Controller;

[DBusInterface("org.bluez.Device1")]
interface IBluetoothDevice : IDBusObject
{
    Task ConnectAsync();
    Task DisconnectAsync();
    Task<IBluetoothService[]> DiscoverServicesAsync();
    string Address { get;  }
    string Name { get;}
}

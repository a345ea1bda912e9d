/*
 * D-Bus proxy for a BlueZ adapter that starts and stops discovery and reports found devices.
 */
using System;
using System.Threading.Tasks;
using Tmds.DBus;

namespace welreTix.netcore.Controller;

[DBusInterface("org.bluez.Adapter1")]
interface IBluetoothAdapter : IDBusObject
{
    Task StartDiscoveryAsync();
    Task StopDiscoveryAsync();
    event Action<IBluetoothDevice> DeviceFound;
}

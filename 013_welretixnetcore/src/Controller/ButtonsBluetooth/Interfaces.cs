/*
 * Declares Tmds.DBus proxy interfaces for BlueZ objects, each bound by its attribute to a BlueZ
 * D-Bus interface name. They form a chain: the adapter manager lists adapters, and an adapter's
 * discovery raises DeviceFound. A device connects and returns its GATT services, and a service
 * hands out characteristics by UUID for reading, writing and change notifications.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Tmds.DBus;

namespace welreTix.netcore.Controller.ButtonsBluetooth;

[DBusInterface("org.bluez.AdapterManager1")]
interface IAdapterManager : IDBusObject
{
    Task<IBluetoothAdapter[]> ListAdaptersAsync();
}

[DBusInterface("org.bluez.Adapter1")]
interface IBluetoothAdapter : IDBusObject
{
    Task StartDiscoveryAsync();
    Task StopDiscoveryAsync();
    event Action<IBluetoothDevice> DeviceFound;
}

[DBusInterface("org.bluez.GattCharacteristic1")]
interface IBluetoothCharacteristic : IDBusObject
{
    Task StartNotificationsAsync();
    Task StopNotificationsAsync();
    Task<byte[]> ReadValueAsync(IDictionary<string, object> options);
    Task WriteValueAsync(byte[] value, IDictionary<string, object> options);
    event Action<byte[]> ValueChanged;
}

[DBusInterface("org.bluez.Device1")]
interface IBluetoothDevice : IDBusObject
{
    Task ConnectAsync();
    Task DisconnectAsync();
    Task<IBluetoothService[]> DiscoverServicesAsync();
    string Address { get;  }
    string Name { get;}
}

[DBusInterface("org.bluez.GattService1")]
interface IBluetoothService : IDBusObject
{
    string UUID { get; }
    Task<IBluetoothCharacteristic> GetCharacteristicAsync(string uuid);
}

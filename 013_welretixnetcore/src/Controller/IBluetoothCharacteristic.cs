/*
 * D-Bus proxy for a GATT characteristic. It reads and writes byte values with an options
 * dictionary and raises ValueChanged while notifications are on.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Tmds.DBus;

namespace welreTix.netcore.Controller;

[DBusInterface("org.bluez.GattCharacteristic1")]
interface IBluetoothCharacteristic : IDBusObject
{
    Task StartNotificationsAsync();
    Task StopNotificationsAsync();
    Task<byte[]> ReadValueAsync(IDictionary<string, object> options);
    Task WriteValueAsync(byte[] value, IDictionary<string, object> options);
    event Action<byte[]> ValueChanged;
}

/*
 * D-Bus proxy that lists the BlueZ adapters.
 */
using System.Threading.Tasks;
using Tmds.DBus;

namespace welreTix.netcore.Controller;

[DBusInterface("org.bluez.AdapterManager1")]
interface IAdapterManager : IDBusObject
{
    Task<IBluetoothAdapter[]> ListAdaptersAsync();
}

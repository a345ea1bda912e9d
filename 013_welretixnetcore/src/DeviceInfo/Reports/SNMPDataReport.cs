/*
 * Declares an internal report class with no members, fields or methods, so creating one holds no
 * state and does nothing.
 */
using System.Net.Sockets;
using welreTix.netcore.Controller.Recognizer.SNMP;
using welreTix.netcore.Interfaces;
using welreTix.netcore.Data;

namespace welreTix.netcore.DeviceInfo.Reports
    {
    using System.Collections.Concurrent;
    using System.Drawing.Imaging;
    using System.Management;
    using System.Net.NetworkInformation;
    using global::welreTix.netcore.Interfaces;
    using Newtonsoft.Json;

    internal class SNMPDataReport
    {
    }
}

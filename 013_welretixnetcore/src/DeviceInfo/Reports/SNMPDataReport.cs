using System.Net.Sockets;
using welreTix.netcore.Helpers;
using welreTix.netcore.Controller.Recognizer.SNMP;
using welreTix.netcore.Controller.Snmp;
using welreTix.netcore.Interfaces;
using welreTix.netcore.Data;
using welreTix.netcore.Helpers;

namespace welreTix.netcore.DeviceInfo.Reports
    {
    using System.Collections.Concurrent;
    using System.Drawing.Imaging;
    using System.Management;
    using System.Net.NetworkInformation;
    using global::welreTix.netcore.Repository;
    using global::welreTix.netcore.Interfaces;
    using Helpers;
    using Newtonsoft.Json;
    using static Cui;
    using static Repository.DataBaseComputer;
    using static Repository.DataBaseComputer.Constants;

    internal class SNMPDataReport
    {
    }
}

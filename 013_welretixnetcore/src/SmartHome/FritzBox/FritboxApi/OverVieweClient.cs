/*
 * Reads diagnostic data from a router by building one service client after another and calling its
 * read methods. Each result is stored as a text label followed by its JSON in a list of strings.
 * Ge does the work: it stores the address, builds each client with the given credentials and
 * queries it inside its own try blocks, so one failing read does not stop the reads after it. It
 * also keeps most clients in public properties. InitInfoClient and GetSpeedTest read those
 * properties later, so they depend on the properties being set beforehand, either by Ge or by the
 * caller. Failures go partly to the console and partly into the returned list as short entries.
 */
using Newtonsoft.Json;

using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace welreTix.netcore.SmartHome.FritzBox.FritboxApi
{
    /// <summary>
    /// Instances carry state between calls: Ge overwrites the client properties on every run, and
    /// the other two methods read them afterwards.
    /// </summary>
    public class OverVieweClient
    {
        /// <summary>
        /// Set at the start of each Ge call and passed to every client constructor in that call; no
        /// other method reads it.
        /// </summary>
        private string _url;
        /// <summary>
        /// Ge never assigns this property because it builds a local DeviceInfoClient instead. Only
        /// a caller can set it, and InitInfoClient needs it to be non-null.
        /// </summary>
        public welreTix.netcore.FritzBox.API.DeviceInfoClient _infoClient { get; set; }
        public welreTix.netcore.FritzBox.API.DeviceConfigClient _infoConfig { get; set; }
        public welreTix.netcore.FritzBox.API.LANConfigSecurityClient _lanSecurityClient { get; set; }
        public welreTix.netcore.FritzBox.API.LANDevice.LANEthernetInterfaceClient _lanEthernetClient { get; set; }
        public welreTix.netcore.FritzBox.API.LANDevice.LANHostConfigManagementClient _lanHostConfigManagementClient { get; set; }
        public welreTix.netcore.FritzBox.API.WANDevice.WANCommonInterfaceConfigClient _wanCommonConfigClient { get; set; }
        public welreTix.netcore.FritzBox.API.WANDevice.WANConnectionDevice.WANIPConnectionClient _wanIpConnectionClient { get; set; }
        public welreTix.netcore.FritzBox.API.WANDevice.WANConnectionDevice.WANPPPConnectionClient _wanPPPConnectionClient { get; set; }
        public welreTix.netcore.FritzBox.API.AppSetupClient _appSetupClient { get; set; }
        public welreTix.netcore.FritzBox.API.Layer3ForwardingClient _layer3ForwardingClient { get; set; }
        public welreTix.netcore.FritzBox.API.UserInterfaceClient _userInterfaceClient { get; set; }
        public welreTix.netcore.FritzBox.API.LANDevice.WLANConfigurationClient _wLANConfigurationClient { get; set; }
        public welreTix.netcore.FritzBox.API.LANDevice.WLANConfigurationClient2 _wLANConfigurationClient2 { get; set; }
        public welreTix.netcore.FritzBox.API.LANDevice.WLANConfigurationClient3 _wLANConfigurationClient3 { get; set; }
        public welreTix.netcore.FritzBox.API.WANDevice.WANDSLInterfaceConfigClient _wANDSLInterfaceConfigClient { get; set; }
        public welreTix.netcore.FritzBox.API.WANDevice.WANConnectionDevice.WANEthernetLinkConfigClient _wANEthernetLinkConfigClient { get; set; }

        public welreTix.netcore.FritzBox.API.WANDevice.WANConnectionDevice.WANDSLLinkConfigClient _wANDSLLinkConfigClient { get; set; }
        /// <summary>
        /// Assigned inside Ge and read by GetSpeedTest, so GetSpeedTest only works after Ge has run
        /// or after a caller has set it.
        /// </summary>
        public welreTix.netcore.FritzBox.API.SpeedtestClient _speedtestClient { get; set; }

        /// <summary>
        /// Runs three reads on _infoClient one after another and discards their results. Because
        /// the method is async void, it gives its caller no Task, so the caller cannot wait for the
        /// reads or observe their exceptions. If _infoClient is null, the first await throws a
        /// NullReferenceException.
        /// </summary>
        public async void InitInfoClient()
        {

            await _infoClient.GetDeviceInfoAsync();
            await _infoClient.GetSecurityPortAsync();
            await _infoClient.GetDeviceLogAsync();
        }
        /// <summary>
        /// Runs one read on _speedtestClient and discards the result. Like InitInfoClient, it gives
        /// the caller no Task to await, and it throws on the first line when the property is still
        /// null.
        /// </summary>
        public async void GetSpeedTest()
        {

            await _speedtestClient.GetInfoAsync();
        }
        /// <summary>
        /// Queries every service at url with the given credentials and returns the entries in call
        /// order. Each success adds the label, then "upnp", then the JSON of the result, with no
        /// separator, e.g. "deviceInfo upnp{...}". A failure adds nothing, a short code string or
        /// an exception message, depending on the block, so the list length varies from run to run.
        /// Calls are awaited one at a time, so one slow service delays all the later ones.
        /// </summary>
        public async Task<List<string>> Ge(string url, string uName, string pwd)
        {
            _url = url;
            var intercepts = new List<string>();
            // Kept as a local variable rather than stored in _infoClient, so InitInfoClient cannot
            // use the client built here.
            welreTix.netcore.FritzBox.API.DeviceInfoClient _client = null;
            // When both credentials are given, the constructor runs unguarded and any exception it
            // throws leaves Ge. When either credential is null or empty, the constructor runs
            // inside a try, and a throw records "Non0" and leaves _client null, which skips both
            // device reads below.
            if (!string.IsNullOrEmpty(pwd) && (!string.IsNullOrEmpty(uName)))
            {

                // Only this client gets 9000 as its second constructor argument; every client
                // built later in the method gets 3000.
                _client = new welreTix.netcore.FritzBox.API.DeviceInfoClient(_url, 9000, uName, pwd);

            }
            else
            {
                try
                {
                    _client = new welreTix.netcore.FritzBox.API.DeviceInfoClient(_url, 9000, uName, pwd);

                }
                catch
                {
                    intercepts.Add("Non0");
                }

            }
            if (_client != null)
            {
                try
                {
                    var deviceInfo = await _client.GetDeviceInfoAsync();
                    // SerializeObject writes the whole result object as JSON; a null result
                    // becomes the text "null" after the label.
                    intercepts.Add("deviceInfo upnp" + JsonConvert.SerializeObject(deviceInfo));


                }
                catch (Exception eee)
                {
                    // Unlike most failures here, this one keeps the exception message and appends
                    // it straight to the label, so a message "X" yields the entry "deviceInfoX".
                    intercepts.Add("deviceInfo" + eee.Message);
                }
                try
                {
                    var deviceLog = await _client.GetDeviceLogAsync();
                    intercepts.Add("deviceLog upnp" + JsonConvert.SerializeObject(deviceLog));

                }
                catch
                {
                    // Records the bare string "2" without any exception detail, so only its
                    // position and value mark this failure in the result.
                    intercepts.Add(2.ToString());
                }

            }

            try
            {
                // If this constructor throws, the property keeps its previous value, such as a
                // client from an earlier Ge call or one set by the caller, and the null check
                // below then queries that older client. The same holds for every property-backed
                // client in this method.
                _wANDSLLinkConfigClient = new welreTix.netcore.FritzBox.API.WANDevice.WANConnectionDevice.WANDSLLinkConfigClient(_url, 3000, uName, pwd);
            }
            catch
            {
                // Failures in this section only write a number to the console and add nothing to
                // the list, so in the returned result the only sign of a failed read is a missing
                // entry.
                Console.WriteLine(42);
            }
            if (_wANDSLLinkConfigClient != null)
            {
                // Each read has its own try, so a throwing read skips only its own entry and the
                // client's remaining reads still run.
                try
                {
                    var _b = await _wANDSLLinkConfigClient.GetATMEncapsulationAsync();
                    intercepts.Add("_wANDSLLinkConfigClient.GetATMEncapsulation upnp" + JsonConvert.SerializeObject(_b));

                }
                catch { Console.WriteLine(43); }
                try
                {

                    var _b = await _wANDSLLinkConfigClient.GetAutoConfigAsync();
                    intercepts.Add("_wANDSLLinkConfigClient.GetAutoConfig upnp" + JsonConvert.SerializeObject(_b));


                }
                catch { Console.WriteLine(44); }
                try
                {

                    var _b = await _wANDSLLinkConfigClient.GetAutoConfigAsync();
                    intercepts.Add(" _wANDSLLinkConfigClient.GetAutoConfig upnp" + JsonConvert.SerializeObject(_b));

                }
                catch { Console.WriteLine(45); }
                try
                {

                    var _b = await _wANDSLLinkConfigClient.GetDestinationAddressAsync();
                    intercepts.Add("_wANDSLLinkConfigClient.GetDestinationAddress upnp" + JsonConvert.SerializeObject(_b));



                }
                catch { Console.WriteLine(46); }


                try
                {
                    var _c = await _wANDSLLinkConfigClient.GetDSLLinkInfoAsync();
                    intercepts.Add("_wANDSLLinkConfigClient.GetDSLLinkInfo upnp" + JsonConvert.SerializeObject(_c));


                }
                catch { Console.WriteLine(47); }

                try
                {
                    var _c = await _wANDSLLinkConfigClient.GetDSLLinkInfoAsync();
                    intercepts.Add("_wANDSLLinkConfigClient.GetDSLLinkInfo upnp" + JsonConvert.SerializeObject(_c));


                }
                catch { Console.WriteLine(48); }

                try
                {
                    var _d = await _wANDSLLinkConfigClient.GetInfoAsync();
                    intercepts.Add(" _wANDSLLinkConfigClient.GetInfo upnp" + JsonConvert.SerializeObject(_d));


                }
                catch { Console.WriteLine(49); }


                try
                {

                    var _e = await _wANDSLLinkConfigClient.GetStatisticsAsync();
                    intercepts.Add("d_wANDSLLinkConfigClient.GetStatistics upnp" + JsonConvert.SerializeObject(_e));

                }
                catch { Console.WriteLine(491); }

            }
            // The DSL interface section runs whether or not the DSL link section succeeded,
            // because each section builds and checks its own client.
            try
            {
                _wANDSLInterfaceConfigClient = new welreTix.netcore.FritzBox.API.WANDevice.WANDSLInterfaceConfigClient(_url, 3000, uName, pwd);

            }
            catch
            {
                Console.WriteLine(50);
            }
            if (_wANDSLInterfaceConfigClient != null)
            {
                try
                {
                    var _f = await _wANDSLInterfaceConfigClient.GetDSLDiagnoseInfoAsync();
                    intercepts.Add(" _wANDSLInterfaceConfigClient.GetDSLDiagnoseInfo upnp" + JsonConvert.SerializeObject(_f));

                }
                catch { Console.WriteLine(51); }
                try
                {
                    var _f = await _wANDSLInterfaceConfigClient.GetInfoAsync();
                    intercepts.Add("_wANDSLInterfaceConfigClient.GetInfo upnp" + JsonConvert.SerializeObject(_f));

                }
                catch { Console.WriteLine(52); }
                try
                {
                    var _f = await _wANDSLInterfaceConfigClient.GetStatisticsTotalAsync();
                    intercepts.Add("_wANDSLInterfaceConfigClient.GetStatisticsTotal upnp" + JsonConvert.SerializeObject(_f));


                }
                catch { Console.WriteLine(53); }
            }
            try
            {
                _wANEthernetLinkConfigClient = new welreTix.netcore.FritzBox.API.WANDevice.WANConnectionDevice.WANEthernetLinkConfigClient(_url, 3000, uName, pwd);

            }
            catch
            {
                Console.WriteLine(60);
            }
            if (_wANEthernetLinkConfigClient != null)
            {
                try
                {
                    var _f = await _wANEthernetLinkConfigClient.GetEthernetLinkStatusAsync();
                    intercepts.Add("_wANEthernetLinkConfigClient.GetEthernetLinkStatus upnp" + JsonConvert.SerializeObject(_f));

                }
                catch { Console.WriteLine(61); }

            }
            // The speedtest client is built here mainly so that GetSpeedTest has a client to use
            // after Ge returns.
            try
            {
                _speedtestClient = new welreTix.netcore.FritzBox.API.SpeedtestClient(_url, 3000, uName, pwd);

            }
            catch
            {
                // This section reports failures to the console as single letters instead of
                // numbers.
                await Console.Out.WriteLineAsync("s");
            }
            if (_speedtestClient != null)
            {
                try
                {
                    // The result is awaited but not recorded, so a successful speedtest read adds
                    // no entry to the list.
                    await _speedtestClient.GetInfoAsync();

                }
                catch { await Console.Out.WriteLineAsync("a"); }
            }
            try
            {
                _infoConfig = new welreTix.netcore.FritzBox.API.DeviceConfigClient(_url, 3000, uName, pwd);

            }
            catch
            {
                Console.WriteLine("Non");
            }
            if (_infoConfig != null)
            {
                try
                {
                    // Only the persistent data read is made on this client, and it is stored under
                    // the label "persistentas upnp".
                    var b = await _infoConfig.GetPersistentDataAsync();
                    intercepts.Add("persistentas upnp" + JsonConvert.SerializeObject(b));

                }
                catch
                {
                    Console.WriteLine(3);
                }
            }
            // Blank console lines separate the console output of the client sections that follow.
            Console.WriteLine();
            try
            {
                _lanEthernetClient = new welreTix.netcore.FritzBox.API.LANDevice.LANEthernetInterfaceClient(_url, 3000, uName, pwd);

            }
            catch
            {
                Console.WriteLine("Non1");
            }
            if (_lanEthernetClient != null)
            {
                try
                {
                    // The LAN Ethernet client gets two reads, statistics and then general info,
                    // each recorded under its own label.
                    var _b = await _lanEthernetClient.GetStatisticsAsync();
                    intercepts.Add("lanEthernetClient.GetStatistics upnp" + JsonConvert.SerializeObject(_b));

                }
                catch { Console.WriteLine(4); }
                try
                {
                    var _f = await _lanEthernetClient.GetInfoAsync();
                    intercepts.Add("_lanEthernetClient.GetInfo upnp" + JsonConvert.SerializeObject(_f));

                }
                catch { Console.WriteLine(5); }
            }
            Console.WriteLine();
            try
            {
                _lanSecurityClient = new welreTix.netcore.FritzBox.API.LANConfigSecurityClient(_url, 3000, uName, pwd);

            }
            catch
            {
                Console.WriteLine("Non2");
            }
            if (_lanSecurityClient != null)
            {
                try
                {
                    var _b = await _lanSecurityClient.GetInfoAsync();
                    intercepts.Add("_lanSecurityClient.GetInfo upnp" + JsonConvert.SerializeObject(_b));

                }
                catch { Console.WriteLine(6); }
                try
                {
                    // The current-user read comes after the general info read; if it fails, only
                    // console code 7 is written.
                    var _c = await _lanSecurityClient.GetCurrentUserAsync();
                    intercepts.Add("_lanSecurityClient.GetCurrentUser upnp" + JsonConvert.SerializeObject(_c));

                }
                catch { Console.WriteLine(7); }
            }
            Console.WriteLine();
            try
            {
                _lanHostConfigManagementClient = new welreTix.netcore.FritzBox.API.LANDevice.LANHostConfigManagementClient(_url, 3000, uName, pwd);

            }
            catch
            {
                Console.WriteLine("Non3");
            }
            if (_lanHostConfigManagementClient != null)
            {
                try
                {
                    // Each of the four host configuration reads is recorded independently, so any
                    // subset of them can appear in the result.
                    var _d = await _lanHostConfigManagementClient.GetIPInterfaceNumberOfEntriesAsync();
                    intercepts.Add("_lanHostConfigManagementClient.GetIPInterfaceNumberOfEntries upnp" + JsonConvert.SerializeObject(_d));


                }
                catch { Console.WriteLine(8); }
                try
                {
                    var _d = await _lanHostConfigManagementClient.GetIPRoutersListAsync();
                    // This result is turned into text with ToString instead of JSON. If it is
                    // null, the conditional access gives null, and adding null to a string adds
                    // nothing, so the entry is just the label.
                    intercepts.Add("_lanHostConfigManagementClient.GetIPRoutersList upnp" + _d?.ToString());

                }
                catch { Console.WriteLine(9); }
                try
                {
                    var _d = await _lanHostConfigManagementClient.GetDNSServerAsync();
                    intercepts.Add("_lanHostConfigManagementClient.GetDNSServer upnp" + JsonConvert.SerializeObject(_d));

                }
                catch { Console.WriteLine(10); }

                try
                {
                    var _d = await _lanHostConfigManagementClient.GetInfoAsync();
                    intercepts.Add("_lanHostConfigManagementClient.GetInfo upnp" + JsonConvert.SerializeObject(_d));

                }
                catch { Console.WriteLine(11); }
            }
            Console.WriteLine();
            try
            {
                _layer3ForwardingClient = new welreTix.netcore.FritzBox.API.Layer3ForwardingClient(_url, 3000, uName, pwd);

            }
            catch
            {
                Console.WriteLine("Non4");
            }
            if (_layer3ForwardingClient != null)
            {
                try
                {
                    // The default connection service and the forwarding entries are read from the
                    // same Layer3Forwarding client, in that order.
                    var _d = await _layer3ForwardingClient.GetDefaultConnectionServiceAsync();
                    intercepts.Add("_layer3ForwardingClient.GetDefaultConnectionService upnp" + JsonConvert.SerializeObject(_d));


                }
                catch { Console.WriteLine(12); }
                try
                {
                    var _d = await _layer3ForwardingClient.GetForwardingEntriesAsync();
                    intercepts.Add("_layer3ForwardingClient.GetForwardingEntries upnp" + JsonConvert.SerializeObject(_d));


                }
                catch { Console.WriteLine(13); }
            }

            Console.WriteLine();
            try
            {
                _wLANConfigurationClient = new welreTix.netcore.FritzBox.API.LANDevice.WLANConfigurationClient(_url, 3000, uName, pwd);

            }
            catch
            {
                Console.WriteLine("Non5");
            }
            if (_wLANConfigurationClient != null)
            {
                try
                {
                    // The three WLAN sections run the same six reads in the same order: associated
                    // devices, channel info, info, IPTV optimization, WPS info and statistics.
                    var _d = await _wLANConfigurationClient.GetAssociatedDevicesAsync();
                    intercepts.Add("_wLANConfigurationClient.GetAssociatedDevicesAsync upnp" + JsonConvert.SerializeObject(_d));

                }
                catch { Console.WriteLine(14); }
                try
                {
                    var _d = await _wLANConfigurationClient.GetChannelInfoAsync();
                    intercepts.Add("_wLANConfigurationClient.GetChannelInfo upnp" + JsonConvert.SerializeObject(_d));

                }
                catch { Console.WriteLine(15); }
                try
                {
                    var _d = await _wLANConfigurationClient.GetInfoAsync();
                    intercepts.Add("_wLANConfigurationClient.GetInfo upnp" + JsonConvert.SerializeObject(_d));

                }
                catch { Console.WriteLine(16); }
                try
                {
                    var _d = await _wLANConfigurationClient.GetIPTVOptimizedAsync();
                    intercepts.Add(" _wLANConfigurationClient.GetIPTVOptimized upnp" + JsonConvert.SerializeObject(_d));

                }
                catch { Console.WriteLine(17); }
                try
                {
                    var _d = await _wLANConfigurationClient.GetWPSInfoAsync();
                    intercepts.Add("_wLANConfigurationClient.GetWPSInfo upnp" + JsonConvert.SerializeObject(_d));

                }
                catch { Console.WriteLine(18); }
                try
                {
                    var _d = await _wLANConfigurationClient.GetStatisticsAsync();
                    intercepts.Add("_wLANConfigurationClient.GetStatistics upnp" + JsonConvert.SerializeObject(_d));


                }
                catch { Console.WriteLine(19); }
            }

            Console.WriteLine();
            try
            {
                // It is queried with the same set of calls as the other two WLAN configuration
                // clients.
                _wLANConfigurationClient2 = new welreTix.netcore.FritzBox.API.LANDevice.WLANConfigurationClient2(_url, 3000, uName, pwd);

            }
            catch
            {
                Console.WriteLine("Non5");
            }
            // From this section on, a failed read adds its number to the list as a string, e.g.
            // "20" when GetAssociatedDevicesAsync throws. These failures therefore show up in the
            // returned result rather than only on the console.
            if (_wLANConfigurationClient2 != null)
            {
                try
                {
                    var _d = await _wLANConfigurationClient2.GetAssociatedDevicesAsync();
                    intercepts.Add(" _wLANConfigurationClient2.GetAssociatedDevices upnp" + JsonConvert.SerializeObject(_d));

                }
                catch { intercepts.Add(20.ToString()); }
                try
                {
                    var _d = await _wLANConfigurationClient2.GetChannelInfoAsync();
                    intercepts.Add(" _wLANConfigurationClient2.GetChannelInfo upnp" + JsonConvert.SerializeObject(_d));

                }
                catch { intercepts.Add(21.ToString()); }
                try
                {
                    var _d = await _wLANConfigurationClient2.GetInfoAsync();
                    intercepts.Add("_wLANConfigurationClient2.GetInfo upnp" + JsonConvert.SerializeObject(_d));

                }
                catch { intercepts.Add(22.ToString()); }
                try
                {
                    var _d = await _wLANConfigurationClient2.GetIPTVOptimizedAsync();
                    intercepts.Add("_wLANConfigurationClient2.GetIPTVOptimized upnp" + JsonConvert.SerializeObject(_d));

                }
                catch { intercepts.Add(23.ToString()); }
                try
                {
                    var _d = await _wLANConfigurationClient2.GetWPSInfoAsync();
                    intercepts.Add("_wLANConfigurationClient2.GetWPSInfo upnp" + JsonConvert.SerializeObject(_d));

                }
                catch { intercepts.Add(24.ToString()); }
                try
                {
                    var _d = await _wLANConfigurationClient2.GetStatisticsAsync();
                    intercepts.Add("_wLANConfigurationClient.GetStatistics upnp" + JsonConvert.SerializeObject(_d));


                }
                catch { intercepts.Add(25.ToString()); }
            }
            try
            {
                // The third WLAN client uses the same URL, second argument and credentials as the
                // first two; only its class differs.
                _wLANConfigurationClient3 = new welreTix.netcore.FritzBox.API.LANDevice.WLANConfigurationClient3(_url, 3000, uName, pwd);

            }
            catch
            {
                // A constructor failure here is recorded in the list as "Non6", unlike the earlier
                // property-backed clients, whose constructor failures go only to the console.
                intercepts.Add("Non6");
            }
            if (_wLANConfigurationClient3 != null)
            {
                // Failure codes 26 to 31 follow the order of the six reads in this section.
                try
                {
                    var _d = await _wLANConfigurationClient3.GetAssociatedDevicesAsync();
                    intercepts.Add("_wLANConfigurationClient3.GetAssociatedDevices upnp" + JsonConvert.SerializeObject(_d));
                }
                catch { intercepts.Add(26.ToString()); }
                try
                {
                    var _d = await _wLANConfigurationClient3.GetChannelInfoAsync();
                    intercepts.Add(" _wLANConfigurationClient3.GetChannelInfo upnp" + JsonConvert.SerializeObject(_d));
                }
                catch { intercepts.Add(27.ToString()); }
                try
                {
                    var _d = await _wLANConfigurationClient3.GetInfoAsync();
                    intercepts.Add("_wLANConfigurationClient3.GetInfo upnp" + JsonConvert.SerializeObject(_d));

                }
                catch { intercepts.Add(28.ToString()); }
                try
                {
                    var _d = await _wLANConfigurationClient3.GetIPTVOptimizedAsync();
                    intercepts.Add("_wLANConfigurationClient3.GetIPTVOptimized upnp" + JsonConvert.SerializeObject(_d));
                }
                catch { intercepts.Add(29.ToString()); }
                try
                {
                    var _d = await _wLANConfigurationClient3.GetWPSInfoAsync();
                    intercepts.Add("_wLANConfigurationClient3.GetWPSInfo upnp" + JsonConvert.SerializeObject(_d));

                }
                catch { intercepts.Add(30.ToString()); }
                try
                {
                    var _d = await _wLANConfigurationClient3.GetStatisticsAsync();
                    intercepts.Add("_wLANConfigurationClient3.GetStatistics upnp" + JsonConvert.SerializeObject(_d));

                }
                catch { intercepts.Add(31.ToString()); }
            }
            // The list is created at the start of the method, so whenever Ge returns it returns a
            // non-null list, even if every read failed. In that case the list is empty or holds
            // only failure strings.
            return intercepts;
        }
    }


}

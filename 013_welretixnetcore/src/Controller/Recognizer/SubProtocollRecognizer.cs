/*
 * Builds the list of discovered network devices by merging devices found through RecognizeElements
 * with devices found by scanning the local IPv4 subnets. Get first collects candidate addresses
 * through GetAddresses and GetIPProperties, then runs the recognizer. It fills in each found
 * device's DNS name, MAC from BasicDevicePingOpt.Scan and vendor from GlobalData.Vendors. It
 * removes the addresses those devices occupy from the candidate list, both inline and through
 * Distinct, so IPScanner.GetIPS probes only the remainder. Finally it sets MAC age, plus vendor
 * from oui.json where still missing, using files under GlobalData.PATH_AGENT_HOME. GetOwnIp,
 * GetOwnIps and GetIPProperties each read local interface addresses with different filters, and
 * GetUPAddresses scans the subnets that GetOwnIps reports.
 */
using welreTix.netcore;
using welreTix.netcore.DeviceInfo.HardwareLibrary;
using welreTix.netcore.Data.ObjectConverter;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using welreTix.netcore.DeviceInfo.HardwareLibrary.CapSniffer.ResultMiner.ServiceBase;
using welreTix.netcore.Data;
using System.IO;
using welreTix.netcore.DeviceInfo.Reports;

namespace welreTix.netcore.Controller.Recognizer
{
    /// <summary>
    /// Stateless apart from the read-only wrongAddresses array; every method rereads the network
    /// interfaces on each call.
    /// </summary>
    public static class SubProtocollRecognizer
    {
        private static IPAddress[] wrongAddresses = new IPAddress[] { IPAddress.None, IPAddress.Loopback, IPAddress.Any, IPAddress.IPv6Any, IPAddress.IPv6Loopback, IPAddress.IPv6None, IPAddress.Broadcast };
        /// <summary>
        /// Loads all Network Devices which should be discoverred with the passed IpRange
        /// </summary>
        /// <param name="ranges"></param>
        /// <returns></returns>
        public static async Task<List<DiscoverredDevice>> Get(List<IpRange>? ranges = null, bool isTest = false)
        {
            // Get works in three passes: enrich the recognizer's devices, scan the addresses no
            // device claimed, then add ages and vendors. The ips list is shrunk in place by the
            // first pass and by Distinct, so it must be computed before the recognizer's results
            // are processed.
            RecognizeElements recognizer = new RecognizeElements();
            var ips = GetAddresses(ranges);
            var recognizes = new List<DiscoverredDevice>();
            List<DiscoverredDevice> devicesFromProtocol = null;

            try
            {
                // If Start throws, the error is logged and devicesFromProtocol stays null, so
                // every enrichment step is skipped and Get falls back to scanning all candidate
                // addresses.
                devicesFromProtocol = await recognizer.Start(isTest);
            }
            catch (Exception ex)
            {
                if (!isTest)
                {
                    GlobalData.logger.LogError(" sb get ex:" + ex.Message);
                }
                else
                {
                    Console.WriteLine(" sb get ex:" + ex.Message);
                }
            }
            GlobalData.logger.LogError("devs" + System.Text.Json.JsonSerializer.Serialize(devicesFromProtocol));
            // The ARP-style scan, vendor loading and per-device enrichment run only when the
            // recognizer returned at least one device.
            if (devicesFromProtocol != null && devicesFromProtocol.Count > 0)
            {
                recognizes.AddRange(devicesFromProtocol);

                var temp1 = BasicDevicePingOpt.Scan();
                // The short-circuit calls Load only when no vendor entries exist yet; its result
                // only controls a console message, so the lookups below use whatever Infos holds,
                // possibly nothing.
                if (GlobalData.Vendors.Infos.Count > 0 || GlobalData.Vendors.Load())
                {
                    System.Console.WriteLine("ok");
                }
                // Each device takes exactly one branch: a non-empty IPAddress list, an IPv4
                // address embedded in Url, or MAC-only matching against the scan results.
                for (int i = 0; i < recognizes.Count; i++)
                {
                    if (recognizes[i].IPAddress != null && recognizes[i].IPAddress.Count > 0)
                    {

                        if (recognizes[i].Name == null)
                        {

                            // Tries the device's addresses in order and keeps the first non-empty
                            // DNS name; if none resolves, Name ends with the last lookup's result.
                            foreach (var ip in recognizes[i].IPAddress)
                            {
                                recognizes[i].Name = IPScanner.GetDnsName(ip);
                                if (!string.IsNullOrEmpty(recognizes[i].Name))
                                {
                                    break;
                                }
                            }


                        }
                        if (recognizes[i].MacAddress == null)
                        {
                            var aprRes = temp1.Find(y => recognizes[i].IPAddress.Any(x => x == y.IPAddress || Uri.TryCreate(x, UriKind.Absolute, out var u) && u.Host == y.IPAddress));
                            if (aprRes != null)
                            {

                                recognizes[i].MacAddress = aprRes.MacAddress;
                                if (recognizes[i].MacAddress != null && recognizes[i].Manufacturer == null)
                                {
                                    // This vendor match is a lowercase substring test, so the
                                    // entry's prefix may sit anywhere in the MAC text, not only at
                                    // its start.
                                    var oui = GlobalData.Vendors.Infos.Find(y => recognizes[i].MacAddress.ToLower().Contains(y.MACAddress.ToLower()));
                                    if (oui != null)
                                    {
                                        recognizes[i].Manufacturer = oui.Vendor;
                                    }
                                }
                            }
                        }
                        else
                        {
                            if (recognizes[i].Manufacturer == null)
                            {
                                var oui = GlobalData.Vendors.Infos.Find(y => recognizes[i].MacAddress.ToLower().Contains(y.MACAddress.ToLower()));
                                if (oui != null)
                                {
                                    recognizes[i].Manufacturer = oui.Vendor;
                                }
                            }

                        }
                        // Only addresses whose text appears verbatim in the device's list are
                        // removed here; URL-form entries are removed later by Distinct.
                        var tmp1Scanners = ips.Where(x => recognizes[i].IPAddress.Contains(x.ToString())).ToList();
                        if (tmp1Scanners.Count > 0)
                        {
                            foreach (var ip in tmp1Scanners)
                            {
                                ips.Remove(ip);
                            }
                        }
                        continue;
                    }
                    if (recognizes[i].Url != null)
                    {
                        Match mac = new Regex(@"(?:[0-9]{1,3}\.){3}[0-9]{1,3}", RegexOptions.Compiled).Match(recognizes[i].Url);
                        if (mac != null && mac.Success)
                        {
                            if (recognizes[i].Name == null)
                            {

                                // This branch is reached only when IPAddress is null or empty, so
                                // the substituted empty list keeps the loop from throwing.
                                foreach (var ip in recognizes[i].IPAddress ?? new List<string>())
                                {
                                    recognizes[i].Name = IPScanner.GetDnsName(ip);
                                    if (!string.IsNullOrEmpty(mac.Value))
                                    {
                                        break;
                                    }
                                }


                            }
                            if (recognizes[i].MacAddress == null)
                            {
                                // When the embedded address is found in the scan, the device's
                                // IPAddress is replaced by that single address along with the MAC.
                                var aprRes = temp1.Find(y => mac.Value == y.IPAddress);
                                if (aprRes != null)
                                {
                                    recognizes[i].IPAddress = new List<string>() { mac.Value };
                                    recognizes[i].MacAddress = aprRes.MacAddress;
                                    if (recognizes[i].MacAddress != null && recognizes[i].Manufacturer == null)
                                    {
                                        Console.WriteLine("manufact");
                                        var oui = GlobalData.Vendors.Infos.Find(y => recognizes[i].MacAddress.ToLower().Contains(y.MACAddress.ToLower()));
                                        if (oui != null)
                                        {
                                            recognizes[i].Manufacturer = oui.Vendor;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                if (recognizes[i].Manufacturer == null)
                                {
                                    Console.WriteLine("manufact");
                                    var oui = GlobalData.Vendors.Infos.Find(y => recognizes[i].MacAddress.ToLower().Contains(y.MACAddress.ToLower()));
                                    if (oui != null)
                                    {
                                        recognizes[i].Manufacturer = oui.Vendor;
                                    }
                                }

                            }
                        }
                        else
                        {

                            if (recognizes[i].MacAddress != null)
                            {
                                // MAC comparison here is exact string equality, so case or
                                // separator differences prevent a match.
                                var aprRes = temp1.Find(y => recognizes[i].MacAddress.ToString() == y.MacAddress.ToString());
                                if (aprRes != null)
                                {
                                    // A MAC-only device gains its address from the matching scan
                                    // entry, which lets Distinct remove that address from the
                                    // candidates later.
                                    recognizes[i].IPAddress = new List<string>() { aprRes.IPAddress.ToString() };
                                    if (recognizes[i].Name == null)
                                    {
                                        foreach (var ip in recognizes[i].IPAddress)
                                        {
                                            recognizes[i].Name = IPScanner.GetDnsName(ip);
                                            if (!string.IsNullOrEmpty(mac.Value))
                                            {
                                                break;
                                            }
                                        }


                                    }

                                    if (recognizes[i].Manufacturer == null)
                                    {
                                        var oui = GlobalData.Vendors.Infos.Find(y => recognizes[i].MacAddress.ToLower().Contains(y.MACAddress.ToLower()));
                                        if (oui != null)
                                        {
                                            recognizes[i].Manufacturer = oui.Vendor;
                                        }
                                    }
                                }
                            }

                            continue;

                        }

                    }

                }
                if (!isTest)
                {
                    GlobalData.logger.LogInformation(" sb get devices: " + devicesFromProtocol.Count);
                }
                else
                {
                    Console.WriteLine(" sb get devices: " + devicesFromProtocol.Count);
                }
            }
            Console.WriteLine(recognizes.Count);
            if (devicesFromProtocol != null && devicesFromProtocol.Count > 0)
            {
                // Distinct also removes addresses given in URL form or via Url, covering devices
                // the inline removal above missed.
                ips = Distinct(ips, devicesFromProtocol);
            }


            if (ips.Count > 0)
            {

                // The true argument fills the position that GetUPAddresses fills with withName.
                var hosts = IPScanner.GetIPS(ips.Select(y => y.ToString()).ToList(), true);
                if (!isTest)
                {
                    GlobalData.logger.LogDebug("getted ips " + hosts.Count);
                }
                else
                {
                    Console.WriteLine("getted ips " + hosts.Count);
                }
                if (hosts.Count > 0)
                {
                    foreach (var host in hosts)
                    {
                        // Scanned hosts get their address as both IPAddress and Url, so they look
                        // like protocol devices to later code.
                        var temp = new DiscoverredDevice() { IPAddress = new List<string>() { host.IPAddress }, Url = host.IPAddress };

                        // DeviceType holds the scan's TTL value as text, not a type name.
                        temp.DeviceType = host.TTL.ToString();
                        temp.MacAddress = host.MacAddress;
                        temp.Manufacturer = host.Vendor;
                        recognizes.Add(temp);
                    }
                }
            }
            try
            {
                // If mac-ages.csv cannot be read the whole block is skipped through the catch
                // below, so no device gets an age or the oui.json vendor fallback.
                var agesManager = new MacAges(File.ReadAllText(Path.Combine(GlobalData.PATH_AGENT_HOME, "mac-ages.csv")));
                welreTix.netcore.Data.OUIInfo[] ouis = null;
                bool eVendors = false;
                // The age is set for every device that has a MAC, whether or not a vendor lookup
                // is still needed.
                for (int start = 0; start < recognizes.Count; start++)
                {
                    if (recognizes[start].MacAddress != null)
                    {
                        recognizes[start].Age = agesManager.GetAge(recognizes[start].MacAddress);
                        if (recognizes[start].Manufacturer == null)
                        {
                            // oui.json is parsed at most once per call; a failed or null parse
                            // sets eVendors so later devices skip the vendor step instead of
                            // rereading the file.
                            if (!eVendors)
                            {
                                if (ouis == null)
                                {
                                    try
                                    {
                                        ouis = System.Text.Json.JsonSerializer.Deserialize<welreTix.netcore.Data.OUIInfo[]>(File.ReadAllText(Path.Combine(GlobalData.PATH_AGENT_HOME, "oui.json")));

                                    }
                                    catch (Exception er)
                                    {
                                        GlobalData.logger.LogError("oui er:" + er.Message);
                                    }
                                    if (ouis == null)
                                    {
                                        eVendors = true;
                                        continue;
                                    }
                                }
                                // Here the match is a case-insensitive test that the MAC starts
                                // with the entry's prefix, and the value stored is the entry's
                                // vendor.
                                recognizes[start].Manufacturer = ouis.FirstOrDefault(y => recognizes[start].MacAddress.ToUpper().StartsWith(y.MACAddress.ToUpper()))?.Vendor;
                            }
                        }
                    }
                }
            }
            catch (Exception er)
            {
                GlobalData.logger.LogError("macages er:" + er.Message);
            }

            return recognizes;
        }

        private static System.Collections.Generic.List<System.Net.IPAddress> Distinct(List<IPAddress> ipAddressesFromSubnet, List<DiscoverredDevice> devices)
        {
            for (int start = 0; start < devices.Count; start++)
            {
                if (devices[start].IPAddress != null && devices[start].IPAddress.Count > 0)
                {
                    bool foundone = false;

                    // The loop stops at the first bare IPv4 entry that was a candidate; a match
                    // through a URI host does not stop it.
                    for (int next = 0; next < devices[start].IPAddress.Count && !foundone; next++)
                    {
                        // Only IPv4 text counts as bare; IPv6 text falls through to the URI
                        // branch.
                        if (IPAddress.TryParse(devices[start].IPAddress[next], out IPAddress ipAddress) && ipAddress != null && ipAddress.AddressFamily == AddressFamily.InterNetwork)
                        {
                            IPAddress ip = IPAddress.Parse(devices[start].IPAddress[next]);

                            foundone = ipAddressesFromSubnet.Contains(ip);
                            if (foundone)
                            {
                                ipAddressesFromSubnet.Remove(ip);
                            }
                            
                        }
                        else
                        {
                            Uri uri = null;
                            try
                            {
                                uri = new Uri(devices[start].IPAddress[next]);
                            }
                            catch
                            {
                                // An entry that is neither an address nor a valid URI is skipped
                                // and the next entry is tried.
                                continue;
                            }
                            if (uri != null && uri.Host != null && IPAddress.TryParse(uri.Host, out ipAddress) && ipAddress != null && ipAddress.AddressFamily == AddressFamily.InterNetwork)
                            {
                                if (ipAddressesFromSubnet.Contains(ipAddress))
                                {
                                    ipAddressesFromSubnet.Remove(ipAddress);
                                }

                            }
                        }
                    }
                    // Url is checked only if no bare address of the device was a candidate, so a
                    // device matched through a URI host still has its Url examined.
                    if (foundone)
                    {
                        continue;
                    }
                }

                if (devices[start].Url != null)
                {
                    if (IPAddress.TryParse(devices[start].Url, out IPAddress ipAddress) && ipAddress.AddressFamily == AddressFamily.InterNetwork)
                    {
                        if (ipAddressesFromSubnet.Contains(ipAddress))
                        {
                            ipAddressesFromSubnet.Remove(ipAddress);
                        }
                    }
                    else
                    {
                        Uri uri = null;
                        try
                        {
                            uri = new Uri(devices[start].Url);
                        }
                        catch
                        {
                            // An unparseable Url ends processing of this device only; the outer
                            // loop moves to the next device.
                            continue;
                        }
                        if (uri.Host != null && IPAddress.TryParse(uri.Host, out ipAddress) && ipAddress != null && ipAddress.AddressFamily == AddressFamily.InterNetwork)
                        {
                            if (ipAddressesFromSubnet.Contains(ipAddress))
                            {
                                ipAddressesFromSubnet.Remove(ipAddress);
                            }

                        }
                    }
                }
            }
            return ipAddressesFromSubnet;
        }

        /// <summary>
        /// LoadsAll IPs in the Subnettes which would be looked up by recognizer on the basement of Passed Networks subnet
        /// </summary>
        /// <param name="ranges"></param>
        /// <returns>List of IPAddress</returns>
        public static List<IPAddress> GetAddresses(List<IpRange> ranges = null)
        {
            //loads the Ipaddresses of the Networks subnet 
            var ipProperties = GetIPProperties();
            // Each local address is expanded either into its whole subnet or into the addresses
            // IpTransformation.GetIPAddresses derives from ranges, and the results are
            // concatenated. Overlapping subnets from two interfaces can therefore yield
            // duplicates.
            if (ipProperties != null)
            {
                var addresses = new List<IPAddress>();

                foreach (var ips in ipProperties)
                {
                    List<IPAddress> subnets;
                    if (ranges == null)
                    {
                        // The subnet size comes from the prefix length GetSubnetMasc derives from
                        // the mask; any address whose text equals the mask text is dropped.
                        subnets = IpTransformation.GetAllAddressesFromSubnet(IPAddress.Parse(ips.Key), IpTransformation.GetSubnetMasc(ips.Value))?.Where(y => y.ToString().ToLower() != ips.Value.ToLower()).ToList();
                    }
                    else
                    {
                        subnets = IpTransformation.GetIPAddresses(IPAddress.Parse(ips.Key), ranges);
                    }

                    // A null result from either address helper is skipped.
                    if (subnets != null && subnets.Count > 0)
                    {
                        addresses.AddRange(subnets);
                    }
                }
                return addresses;
            }

            return new List<IPAddress>();
        }
        /// <summary>
        /// Loads the first IPv4 address of the non virtual network cards which is not link-local, loopback or broadcast
        /// </summary>
        /// <returns>Subnetzmask as key and IPAddress as value</returns>
        public static KeyValuePair<string, string> GetOwnIp()
        {
            // If no card qualifies, the pair returned is an empty mask with a null address.
            string mask = "";
            string ip = null;

            // These prefix tests run on the address text, so any address whose first octet is 169,
            // 127 or 255 is rejected.
            var startLabel = new Regex("^169", RegexOptions.IgnoreCase);
            var wrongLabel = new Regex("^127", RegexOptions.IgnoreCase);
            var broadcast = new Regex("^255", RegexOptions.IgnoreCase);
            // Cards are excluded when their description contains "virtual" in any letter case;
            // their operational status is not checked.
            foreach (var networkCard in NetworkInterface.GetAllNetworkInterfaces().Where(y => !y.Description.ToLower().Contains("virtual")))
            {
                foreach (var connection in networkCard.GetIPProperties().UnicastAddresses)
                {
                    Console.WriteLine("a" + connection.Address.ToString());

                    if (connection.Address.AddressFamily == AddressFamily.InterNetwork)
                    {
                        Console.WriteLine("anetwork");
                        if (!broadcast.IsMatch(connection.Address.ToString()) && !wrongLabel.IsMatch(connection.Address.ToString()) && !startLabel.IsMatch(connection.Address.ToString()))
                        {
                            ip = connection.Address.ToString();
                            mask = connection.IPv4Mask.ToString();
                            break;
                        }
                    }
                }
            }
            return new KeyValuePair<string, string>(mask, ip);
        }
        /// <summary>
        /// Returns address-to-mask pairs for every IPv4 address on interfaces that are up and not
        /// described as virtual, minus the exact values in wrongAddresses. Dictionary.Add throws if
        /// the same address is reported twice.
        /// </summary>
        public static Dictionary<string, string> GetOwnIps()
        {
            var result = new Dictionary<string, string>();
            foreach (var networkCard in NetworkInterface.GetAllNetworkInterfaces().Where(y => y.OperationalStatus == OperationalStatus.Up && !y.Description.ToLower().Contains("virtual")))
            {
                foreach (var connection in networkCard.GetIPProperties().UnicastAddresses)
                {
                    if (connection.Address.AddressFamily == AddressFamily.InterNetwork && !wrongAddresses.Contains(connection.Address))
                    {
                        result.Add(connection.Address.ToString(), connection.IPv4Mask.ToString());
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// LoadsAll IPs in the Subnettes of all Valid Networks of the Computer
        /// </summary>
        /// <param name="exeptaddresses"></param>
        /// <param name="withName"></param>
        /// <param name="withPorts"></param>
        /// <returns>IPScanner with Informations </returns>
        public static List<IPScanner> GetUPAddresses(List<IPAddress> exeptaddresses = null,  bool withName = false, bool withPorts = false)
        {
            // Each local address is expanded into its full subnet, then the exceptions are removed
            // and the remainder is probed.
            var ipAddressesFromSubnet = new List<IPAddress>();

            foreach (var ips in GetOwnIps())
            {
                if (ips.Key != null && ips.Value != null)
                {
                    int subnetzmask = IpTransformation.GetSubnetMasc(ips.Value);
                    var ips1 = IpTransformation.GetAllAddressesFromSubnet(IPAddress.Parse(ips.Key), subnetzmask);
                    
                    // A subnet that yields one address or none is ignored.
                    if (ips1 != null && ips1.Count > 1)
                    {
                        ipAddressesFromSubnet.AddRange(ips1);
                    }
                }
            }
            // Exclusion uses IPAddress equality, so values match regardless of how the addresses
            // were created.
            if (exeptaddresses != null)
            {
                ipAddressesFromSubnet = ipAddressesFromSubnet.Where(y => !exeptaddresses.Contains(y)).ToList();
            }

            if (ipAddressesFromSubnet.Count > 0)
            {
                return IPScanner.GetIPS(ipAddressesFromSubnet.Select(y => y.ToString()).ToList(), withName, withPorts);
            }

            return new List<IPScanner>();
        }

        /// <summary>
        /// Loads all interesting IPProperties of System and Saves it in Dictionary with Ipaddress as key and Mask as value
        /// </summary>
        /// <returns></returns>
        public static Dictionary<string, string> GetIPProperties()
        {
            // Keys are local addresses and values their masks. Unlike GetOwnIps, cards are not
            // required to be up, and the 169, 127 and 255 first-octet exclusions are text-prefix
            // tests.
            var dict = new Dictionary<string, string>();
            var startLabel = new Regex("^169", RegexOptions.IgnoreCase);
            var wrongLabel = new Regex("^127", RegexOptions.IgnoreCase);
            var broadcast = new Regex("^255", RegexOptions.IgnoreCase);
            foreach (var networkCard in NetworkInterface.GetAllNetworkInterfaces().Where(y => !y.Description.ToLower().Contains("virtual")))
            {
                string mask = "";
                string ip = null;
                foreach (var connection in networkCard.GetIPProperties().UnicastAddresses)
                {
                    if (connection.Address.AddressFamily == AddressFamily.InterNetwork && !broadcast.IsMatch(connection.Address.ToString()) && !wrongLabel.IsMatch(connection.Address.ToString()) && !startLabel.IsMatch(connection.Address.ToString()))
                    {
                        ip = connection.Address.ToString();
                        mask = connection.IPv4Mask.ToString();
                        if (!string.IsNullOrEmpty(mask) && mask[0] != '0' && !dict.ContainsKey(ip))
                        {
                            dict.Add(ip, mask);
                        }
                    }
                }

            }
            return dict;
        }
    }
}

/*
 * Finds devices on the local network and stores one inventory record per run.
 * GetRemoteClientsAsync takes one of two paths. A full scan hands _ranges, built earlier by the
 * Transform overloads, to SubProtocollRecognizer and maps each discovered device to a
 * RemoteClient. A fast scan runs PowerShell's Get-NetNeighbor, parses its JSON into PsClient
 * objects, keeps entries with State 4 or 5, and adds reverse-DNS names and MAC vendors. The
 * clients are then serialized to JSON and, when any exist, handed to GlobalData.Connection for
 * insertion.
 */
using welreTix.netcore.Data;
using welreTix.netcore.DeviceInfo.HardwareLibrary;
using welreTix.netcore.Controller.Recognizer;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace welreTix.netcore.Controller
{
    public class NetworkInventoryController
    {
        /// <summary>
        /// Starts null and is replaced as a whole by Transform(IEnumerable&lt;string&gt;).
        /// Transform(int) appends to it, so it relies on that overload having run first. The full
        /// scan passes the list unchanged to SubProtocollRecognizer.Get.
        /// </summary>
        private List<IpRange> _ranges = null;

        /// <summary>
        /// Static, so it is one flag for the whole process rather than one per controller; it is
        /// set at the start of GetRemoteClientsAsync and cleared after collection, before the
        /// database insert.
        /// </summary>
        public static bool isSearching = false;

        /// <summary>
        /// Holds the PsClient list from the most recent JSON parse;
        /// GetReachableClientsFromJsonAsync overwrites it and then filters it in place.
        /// </summary>
        private List<PsClient> tempClients = new List<PsClient>();

        private List<RemoteClient> clients;
        private ILogger<object> _logger;

        public NetworkInventoryController(ILogger<object> logger)
        {
            this._logger = logger;
        }

        // convert string to stream
        public static Stream GenerateStreamFromString(string s)
        {
            var stream = new MemoryStream();
            // The writer is not disposed, because disposing a StreamWriter also closes the
            // MemoryStream being returned; Flush pushes the buffered text (UTF-8 without a
            // byte-order mark, the StreamWriter default) into the stream.
            var writer = new StreamWriter(stream);
            writer.Write(s);
            writer.Flush();
            // Rewinds the stream so the caller reads from the first byte instead of from the end
            // of the written text.
            stream.Position = 0;
            return stream;
        }

        public async Task<bool> GetRemoteClientsAsync(bool fastinventory)
        {
            // oneInventory collects the scan type, the device count and the JSON as the scan
            // proceeds, and is stored only at the end.
            NetworkInventoryDto oneInventory = new NetworkInventoryDto();
            isSearching = true;
            string jsonDataString = string.Empty;
            try
            {
                if (!fastinventory)
                {
                    oneInventory.NetworkInventoryType = NetworkInventoryType.FullScan;
                    // When founds is null, FoundDevices keeps its default and jsonDataString stays
                    // empty, so the method returns false without inserting anything.
                    var founds = await SubProtocollRecognizer.Get(_ranges);
                    if(founds != null)
                    {
                        oneInventory.FoundDevices = founds.Count();
                        List<RemoteClient> foundV2Clients = new List<RemoteClient>();
                        // Copies each discovered device field by field: IPv4Address takes
                        // device.Url and OsType takes device.DeviceType. AdditionalData prefers
                        // InfoJson and falls back to the JSON of device.Services when InfoJson is
                        // null.
                        foreach (DiscoverredDevice device in founds)
                        {
                            RemoteClient newClient = new RemoteClient()
                            {
                                Hostname = device.Name,
                                Model = device.Model,
                                DeviceDescripton = device.DeviceDescripton,
                                MacAddress = device.MacAddress,
                                OsType = device.DeviceType,
                                IPAddress = device.IPAddress,
                                IPv4Address = device.Url,
                                MacAddressVendor = device.Manufacturer,
                                AdditionalData = device.InfoJson != null ? device.InfoJson : JsonConvert.SerializeObject(device.Services),
                                AdditionalDataXml = device.InfoXML,
                                SNMPVersion = device.DeviceVersion,
                            };

                            foundV2Clients.Add(newClient);
                        }

                        // Only a non-empty list is serialized; an empty one leaves jsonDataString
                        // as string.Empty, which the final check treats as nothing found.
                        if (foundV2Clients.Count > 0)
                        {
                            jsonDataString = JsonConvert.SerializeObject(foundV2Clients);
                        } 
                    }

                    // Logs the serialized result, or an empty string, at error level on every full
                    // scan.
                    _logger.LogError(jsonDataString);
                }
                else
                {
                    try
                    {
                        oneInventory.NetworkInventoryType = NetworkInventoryType.FastScan;
                        // Find new Clients
                        string clientsJson = await SearchClients();
                        // A blank PowerShell result is only logged; the same value still goes on
                        // to the parser below.
                        if (string.IsNullOrWhiteSpace(clientsJson))
                        {
                            _logger.LogError("GetRemoteClientsAsync -> clientsJson is Null");
                        }
                        // Holds only neighbour entries whose State is 4 or 5, already converted to
                        // RemoteClient.
                        List<RemoteClient>? reachableClients = GetReachableClientsFromJsonAsync(clientsJson);
                        if (reachableClients != null)
                        {
                            oneInventory.FoundDevices = reachableClients.Count();
                            // Each lookup is awaited in turn, so a fast scan lasts about as long
                            // as all reverse-DNS calls added together. Both helpers swallow their
                            // own failures and leave the field unchanged.
                            foreach (RemoteClient rcitem in reachableClients)
                            {
                                await rcitem.GetClientname();
                                rcitem.GetManufacturer();
                            }

                            // JSON-String aus clients erstellen
                            try
                            {
                                // An empty reachable list serializes to "[]", which the final
                                // check treats the same as no data.
                                jsonDataString = JsonConvert.SerializeObject(reachableClients);
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError("GetRemoteClientsAsync: " + ex.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("GetRemoteClientsAsync Global Try ex:" + ex.ToString());
            }

            // Reached whichever path ran, because every exception above is caught, so the flag is
            // always cleared before the insert.
            isSearching = false;
            oneInventory.InventoryJson = jsonDataString;

            // Nothing is inserted when no devices were serialized: string.Empty covers a null or
            // empty full-scan result, and "[]" covers an empty fast-scan list. Otherwise the
            // insert's result becomes the method's result.
            if (string.IsNullOrWhiteSpace(jsonDataString) || jsonDataString == "[]")
            {
                return false;
            }
            return await GlobalData.Connection.InsertNetworkInventoryData(oneInventory);
        }

        /// <summary>
        /// Merges a fresh scan into a previous list. Matched old entries are kept, with their gaps
        /// filled; unmatched new entries are enriched and added; old entries not seen again are
        /// appended last. Example: new [A, B] and old [B', C], where B and B' share a MAC, gives
        /// [A, clone of B', C]. With isTest set, vendor lookups are skipped.
        /// </summary>
        private async Task<List<RemoteClient>> DisctinctClients(List<RemoteClient> foundV2Clients, List<RemoteClient> old, bool isTest = false)
        {
            List<RemoteClient> clients = new List<RemoteClient>();
            for (int i = 0; i < foundV2Clients.Count; i++)
            {
                // Matches on MacAddress, or on IPAddress, which as a List<string> is compared by
                // reference, not by content; the first matching old entry wins.
                RemoteClient client = old.FirstOrDefault(x => x.MacAddress == foundV2Clients[i].MacAddress || x.IPAddress == foundV2Clients[i].IPAddress);
                if (client != null)
                {
                    if (client.MacAddress == null)
                    {
                        client.MacAddress = foundV2Clients[i].MacAddress;
                    }
                    if (client.IPAddress == null && foundV2Clients[i].IPAddress != null)
                    {
                        client.IPAddress = foundV2Clients[i].IPAddress;
                    }
                    if (client.Hostname == null)
                    {
                        await client.GetClientname();
                    }

                    if (client.MacAddressVendor == null && !isTest)
                    {
                        client.GetManufacturer();
                    }

                    clients.Add(client.CloneEntity());
                    // Removing the matched entry stops it from matching a later new entry and from
                    // being appended again by the AddRange below; this also changes the caller's
                    // old list.
                    old.Remove(client);
                }
                else
                {
                    await foundV2Clients[i].GetClientname();
                    if (!isTest)
                    {
                        foundV2Clients[i].GetManufacturer();
                    }
                    clients.Add(foundV2Clients[i]);
                }
            }
            // Devices missing from this scan are not dropped; they follow all the devices that
            // were found.
            if (old.Count > 0)
                clients.AddRange(old);
            return clients;
        }

        /// <summary>
        /// Performs the fast-scan collection step without the hostname and vendor lookups,
        /// returning whatever GetReachableClientsFromJsonAsync produces.
        /// </summary>
        private async Task<List<RemoteClient>> FindNew()
        {
            string clientsJson = await SearchClients();
            if (string.IsNullOrWhiteSpace(clientsJson))
            {
                _logger.LogError("GetRemoteClientsAsync -> clientsJson is Null");
            }
            return GetReachableClientsFromJsonAsync(clientsJson);
        }

        /// <summary>
        /// Runs Get-NetNeighbor in a hidden PowerShell process and returns its complete standard
        /// output, the neighbour table as JSON. The read waits until PowerShell closes its output,
        /// so the call lasts as long as the command.
        /// </summary>
        public async Task<string> SearchClients()
        {
            ProcessStartInfo procStartInfo = new ProcessStartInfo
            {
                FileName = "powershell.exe",
                Arguments = "Get-NetNeighbor | ConvertTo-Json",
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                CreateNoWindow = true,
            };
            using (Process process = new Process())
            {
                process.StartInfo = procStartInfo;
                try
                {
                    process.Start();
                }
                catch (Exception ex)
                {
                    // A start failure is only logged, and execution continues to the read below.
                    _logger.LogError(ex, "Process in der Methode: SearchClients()");
                }
                if (process != null)
                {
                    string content = await process.StandardOutput.ReadToEndAsync();
                    process.Close();
                    return content;
                }
            }
            return null;
        }

        /// <summary>
        /// Parses the PowerShell JSON into PsClient objects, keeps only entries whose State is 4 or
        /// 5, and wraps each remaining entry in a RemoteClient. Example: entries with States 5, 2,
        /// 4 and 6 leave the first and the third. Parse errors are logged instead of thrown.
        /// </summary>
        public List<RemoteClient>? GetReachableClientsFromJsonAsync(string clientJson)
        {
            try
            {
                tempClients = JsonConvert.DeserializeObject<List<PsClient>>(clientJson)!;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "GetReachableClientsFromJsonAsync: JSON parse failed");
            }
            if (tempClients != null)
            {
                // RemoveAll filters the shared tempClients list in place, so the field holds only
                // the kept entries afterwards.
                tempClients.RemoveAll(c => c.State != 5 && c.State != 4);

                List<RemoteClient> reachableClients = new List<RemoteClient>();
                foreach (PsClient psClient in tempClients)
                {
                    reachableClients.Add(new RemoteClient(psClient));
                }
                return reachableClients;
            }
            return null;
        }

        /// <summary>
        /// Except compares with RemoteClient.Equals and GetHashCode, which look only at MacAddress.
        /// A reachable client is therefore added only if no entry in clients already has its MAC,
        /// and duplicate MACs within reachableClients collapse to one, since Except returns
        /// distinct elements.
        /// </summary>
        private void AddNewClientsToUngroupedTab(List<RemoteClient> reachableClients)
        {
            List<RemoteClient> foundNewClients = reachableClients.Except(clients).ToList();
            clients.AddRange(foundNewClients);
        }

        /// <summary>
        /// Adds one range spanning the local subnet from its first to its last listed address. This
        /// happens only when range is smaller than the mask value GetSubnetMasc returns for the
        /// local adapter and the subnet yields more than two addresses.
        /// </summary>
        internal void Transform(int range)
        {
            var localIp = SubProtocollRecognizer.GetOwnIp();
            if (localIp.Key != null && localIp.Value != null)
            {
                int subnetMasc = IpTransformation.GetSubnetMasc(localIp.Key);
                if (range < subnetMasc)
                {
                    var addresslist = IpTransformation.GetAllAddressesFromSubnet(IPAddress.Parse(localIp.Value), subnetMasc);
                    if (addresslist != null && addresslist.Count > 2)
                    {
                        _ranges.Add(new IpRange() { StartAdress = addresslist.FirstOrDefault().GetAddressBytes(), EndAdress = addresslist.LastOrDefault().GetAddressBytes() });
                    }
                }
            }
        }
        internal void Transform(IEnumerable<string> enumerable)
        {
            Dictionary<IPAddress, IPAddress> ipRanges = new Dictionary<IPAddress, IPAddress>();
            foreach (string str in enumerable)
            {
                var addressen = GetAddresses(str);
                if (addressen.Key != null)
                {
                    if (ipRanges.ContainsKey(addressen.Key))
                    {
                        if (ipRanges[addressen.Key] == null || (addressen.Value != null && IsHigher(ipRanges[addressen.Key], addressen.Value)))
                        {
                            ipRanges[addressen.Key] = addressen.Value;
                        }
                    }
                    else
                    {
                        ipRanges.Add(addressen.Key, addressen.Value);
                    }
                }
            }
            _ranges = TransformAddresses(ipRanges);
        }

        private KeyValuePair<IPAddress, IPAddress> GetAddresses(string client)
        {
            if (client != null)
            {
                string start;
                string end = null;
                if (client.Contains("-"))
                {
                    var parts = client.Split("-");
                    start = parts[0];
                    end = parts[1];
                }
                else
                {
                    start = client;
                }
                if (start != null && IPAddress.TryParse(start, out IPAddress first))
                {
                    if (end != null && IPAddress.TryParse(end, out IPAddress last))
                    {
                        if (IsHigher(first, last))
                        {
                            return new KeyValuePair<IPAddress, IPAddress>(first, last);
                        }
                        return new KeyValuePair<IPAddress, IPAddress>(null, null);
                    }
                    return new KeyValuePair<IPAddress, IPAddress>(first, null);
                }
            }
            return new KeyValuePair<IPAddress, IPAddress>(null, null);
        }

        private List<IpRange> TransformAddresses(Dictionary<IPAddress, IPAddress> addresses)
        {
            List<IpRange> ranges = new List<IpRange>();
            foreach (var item in addresses)
            {
                IpRange ipRange = new IpRange();
                ipRange.StartAdress = item.Key.GetAddressBytes();
                if (item.Value == null)
                {
                    var adressList = ipRange.StartAdress.Take(ipRange.StartAdress.Length - 1).ToList();
                    adressList.Add(254);
                    ipRange.EndAdress = adressList.ToArray();
                }
                else
                {
                    ipRange.EndAdress = item.Value.GetAddressBytes();
                }
                ranges.Add(ipRange);
            }
            return ranges;
        }

        private bool IsHigher(IPAddress old, IPAddress newAddress)
        {
            byte[] oldAddressbytes = old.GetAddressBytes();
            byte[] newAddressAddressbytes = newAddress.GetAddressBytes();
            for (int i = 0; i < oldAddressbytes.Length; i++)
            {
                if (oldAddressbytes[i] < newAddressAddressbytes[i])
                {
                    return true;
                }
                else if (oldAddressbytes[i] > newAddressAddressbytes[i])
                {
                    return false;
                }
            }
            return false;
        }
    }
}

/*
 * Runs six device-discovery recognizers one after another and merges what they found into a single
 * list of DiscoverredDevice records. Each recognizer is started and then polled every 100 ms until
 * it reports IsDone, or until an eight-minute token that all of them share is cancelled. The merge
 * goes in a fixed order. OverlayDiscover results seed the list, then ONVIF cameras, UPnP devices,
 * DeviceDiscovery, SNMP and internet-gateway results are each matched against existing entries by
 * address. A matching entry is enriched in place, and a device with no match is appended. A later
 * source therefore overwrites fields set by an earlier one.
 */
using System.Net;
using System.Net.Sockets;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using welreTix.netcore.Controller.Recognizer.FritzBox;
using welreTix.netcore.Controller.Recognizer.Level2Level3;
using welreTix.netcore.Controller.Recognizer.MI;
using welreTix.netcore.Controller.Recognizer.OnvifDiscovery;
using welreTix.netcore.Controller.Recognizer.OnvifDiscovery.Models;
using welreTix.netcore.Controller.Recognizer.SNMP;
using welreTix.netcore.Controller.Recognizer.UbiniquityDiscovery;
using welreTix.netcore.Controller.UPNP;
using welreTix.netcore;
using welreTix.netcore.Controller.Recognizer.OnvifCamera;

namespace welreTix.netcore.Controller.Recognizer;

public class RecognizeElements
{

    /// <summary>
    /// Filled by Start and then searched by concrete type during the merge, so each merge step
    /// finds its recognizer with FirstOrDefault and a type test rather than through a separate
    /// variable.
    /// </summary>
    private List<IRecognizer> recognizers = new List<IRecognizer>();
    /// <summary>
    /// Returns the merged list. If no recognizer reports IsDone, the merge is skipped entirely and
    /// an empty list is returned.
    /// </summary>
    public async Task<List<DiscoverredDevice>> Start(bool isTest = false){

        var mi = new OverlayDiscover();
        var ovivif = new OnvifRecognizer();
        var ubnq = new DeviceDiscovery();
        var script = new ScriptForL2L3();
        var upnp = new UPNPDiscovery();
        var snmp = new SnmpRecognizer();
        var fritz = new DiscoveryFritzBox();
        // A single token covers the whole run because CancelAfter starts counting when it is
        // called. The eight minutes are shared by all recognizers, not granted to each one.
        CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
        List<DiscoverredDevice> devicesList = new List<DiscoverredDevice>();
        if(!isTest)
        {
            cancellationTokenSource.CancelAfter(new TimeSpan(0, 8, 0));
        }else{
            cancellationTokenSource.CancelAfter(new TimeSpan(0, 8, 0));
        }

        // The order of Add decides the order in which recognizers run. Only four types are read
        // back by their variables' lookups below, and every lookup goes by type, so reordering
        // here changes timing but not the merge.
        recognizers.Add(mi);
        recognizers.Add(ovivif);
        recognizers.Add(ubnq);
        recognizers.Add(upnp);
        recognizers.Add(snmp);
        recognizers.Add(fritz);

        // Recognizers run sequentially. Once the token has fired, each remaining recognizer is
        // still started, then stopped after its first 100 ms wait.
        foreach (var item in recognizers) {
            try{
                item.Start();
            }catch (Exception ex) {
                GlobalData.logger?.LogError("RecognizeElements Start " + item.GetType().ToString() + " ex: " + ex.ToString());
                // Marking a failed recognizer as done keeps the loop moving. The merge then reads
                // its Devices, which the null and count checks below skip when empty.
                item.IsDone = true;
                continue;
            }
            while (!item.IsDone)
            {
               await Task.Delay(100);
               // Stop is only called on timeout. A recognizer stopped this way may still report
               // IsDone as false, and every merge step below ignores results whose IsDone is
               // false.
               if (cancellationTokenSource.IsCancellationRequested){item.Stop();break;}
            }
        }

        
        Console.WriteLine("1");
        if (recognizers.Any(x => x.IsDone))
        {
            // OverlayDiscover results form the base list, because nothing is in devicesList yet
            // for them to match.
            MI.OverlayDiscover? xiomi = recognizers.FirstOrDefault(x => x is MI.OverlayDiscover) as OverlayDiscover;
            if(xiomi.IsDone && xiomi.Devices != null && xiomi.Devices.Count > 0)
            {
                Console.WriteLine("121");
                if(!isTest){GlobalData.logger?.LogDebug("xiomi devs " + xiomi.Devices.Count.ToString());}
                // Url is set to the bare IP string, so later steps can match this entry either by
                // exact equality or by UrlHasHost parsing another source's URL down to its host.
                devicesList.AddRange(xiomi.Devices.Select(y => new DiscoverredDevice(){
                    Name = y.Name,
                    IPAddress = new List<string>(){y.IpAddress},
                    Url = y.IpAddress,
                    DeviceType = y.Type.ToString(),
                    Manufacturer = "XiaoMI",
                    SerialNumber = y.Serial
                }));
            }else
            {   
                Console.WriteLine("122");
                if(!isTest){
                    GlobalData.logger?.LogDebug("xiomi devs is null " + xiomi.IsDone.ToString() + " " + (xiomi.Devices != null).ToString());
                }else
                {
                    Console.WriteLine("xiomi devs is null " + xiomi.IsDone.ToString() + " " + (xiomi.Devices != null).ToString());
                }
            }

            Console.WriteLine("2");
            OnvifRecognizer? cameras = recognizers.FirstOrDefault(x => x is OnvifRecognizer) as OnvifRecognizer;
            // The ONVIF lookup is dereferenced without a null check, so it relies on the
            // OnvifRecognizer added above being in the list.
            if(cameras.IsDone && cameras.Devices != null && cameras.Devices.Count > 0)
            {
                Console.WriteLine("123");
                if(!isTest){GlobalData.logger?.LogDebug("cameras devs " + cameras.Devices.Count.ToString());}else{Console.WriteLine("cameras devs " + cameras.Devices.Count.ToString());} 
                var length = cameras.Devices.Count;
                foreach (var device in cameras.Devices)
                {
                    // Matching here is exact string equality between the camera's Address and an
                    // entry's Url, with no URL parsing. An entry only matches if its Url was
                    // stored in the same form.
                    var fromMi = devicesList.FirstOrDefault(y => device.Address == y.Url);
                    if (fromMi != null)
                    {
                        Console.WriteLine("124");
                        fromMi.Manufacturer = device.Mfr;
                        // A match replaces the entry's addresses with the camera's XAdresses,
                        // discarding the bare IP placed there by the earlier step.
                        fromMi.IPAddress = device.XAdresses.ToList();
                        fromMi.Model= device.Model;
                        // Types are joined one per line. A null or empty Types collection yields a
                        // null description rather than an empty string.
                        fromMi.DeviceDescripton = device.Types != null && device.Types.Count() > 0 ? string.Join(Environment.NewLine, device.Types) : null;
                    }else
                    {
                        Console.WriteLine("125");
                        length -= 1;
                        devicesList.Add(new DiscoverredDevice()
                        {
                            Manufacturer = device.Mfr,
                            Url = device.Address,
                            DeviceType = "camera",
                            DeviceDescripton = device.Types != null && device.Types.Count() > 0 ? string.Join(Environment.NewLine, device.Types) : null,
                            IPAddress = device.XAdresses.ToList(),
                            Model = device.Model
                        });
                    }
                }
            }else
            {
                if(!isTest){
                        GlobalData.logger?.LogDebug("camera devs is null " + cameras.IsDone.ToString() + " " + (cameras.Devices != null).ToString());
                    }
            }
            Console.WriteLine("3");
            
            Console.WriteLine("4");
            UPNPDiscovery? upnpResult = recognizers.FirstOrDefault(x => x is UPNPDiscovery) as UPNPDiscovery;
            // Unlike the other lookups, this one is null-checked, so a missing UPNPDiscovery
            // instance only leads to the debug log in the else branch.
            if(upnpResult != null && upnpResult.IsDone && upnpResult.Devices !=null && upnpResult.Devices.Count > 0)
            {
                if(!isTest){GlobalData.logger?.LogDebug("upnp conf devs " + JsonConvert.SerializeObject(upnpResult.Devices));}else{Console.WriteLine("upnp conf devs " + upnpResult.Devices.Count.ToString());}
                foreach (var device in upnpResult.Devices)
                {
                    Console.WriteLine("126");
                    var fromMi = devicesList.FirstOrDefault(y => UrlHasHost(device.Url, y.Url));
                    if (fromMi != null)
                    {
                        fromMi.PresentationUri =device.PresentationUri;
                        fromMi.CustomProperties = device.CustomProperties;
                        fromMi.DeviceType = device.DeviceType;
                        fromMi.DeviceVersion = device.DeviceVersion;
                        fromMi.InfoXML = device.InfoXML;
                        fromMi.Name = device.FriendlyName;
                        fromMi.SerialNumber = device.SerialNumber;
                        // After a match, both IPAddress and Url hold the full UPnP URL instead of
                        // a bare IP. Later steps that compare plain address strings see that URL.
                        fromMi.IPAddress = new List<string>(){device.Url};
                        // Manufacturer is replaced only when the entry already has one. An entry
                        // with a null Manufacturer keeps it null here.
                        if(fromMi.Manufacturer != null)
                        {
                             fromMi.Manufacturer = device.Manufacturer;
                        }
                        fromMi.Url = device.Url;
                        fromMi.FunctionsUrl = device.FunctionsUrl;
                        fromMi.RootDevice = device.RootDevice;
                        fromMi.ServicesLink = device.Services;
                    }else
                    {
                        fromMi = new DiscoverredDevice();
                        fromMi.ServicesLink = device.Services;
                        fromMi.PresentationUri =device.PresentationUri;
                        fromMi.CustomProperties = device.CustomProperties;
                        fromMi.DeviceType = device.DeviceType;
                        fromMi.DeviceVersion = device.DeviceVersion;
                        fromMi.InfoXML = device.InfoXML;
                        fromMi.Name = device.FriendlyName;
                        fromMi.SerialNumber = device.SerialNumber;
                        fromMi.Url = device.Url;
                        fromMi.Manufacturer = device.Manufacturer;
                        fromMi.IPAddress = CanTransform(new string[]{device.Url});
                        fromMi.Url = device.Url;
                        fromMi.FunctionsUrl = device.FunctionsUrl;
                        fromMi.RootDevice = device.RootDevice;
                        devicesList.Add(fromMi);
                    }
                }
            }else
            {
                if(!isTest){GlobalData.logger?.LogDebug(" UPNPDiscovery conf devs " + upnpResult?.IsDone.ToString() + " " + (upnpResult?.Devices != null).ToString());}
            }
            DeviceDiscovery? ubinq = recognizers.FirstOrDefault(x => x is DeviceDiscovery) as DeviceDiscovery;
            Console.WriteLine("5");
            if(ubinq.IsDone && ubinq.Devices != null && ubinq.Devices.Count > 0)
            {
                
                if(!isTest){GlobalData.logger?.LogDebug("ubinq conf devs " + ubinq.Devices.Count.ToString());}else{Console.WriteLine("ubinq conf devs " + ubinq.Devices.Count.ToString());}
                foreach (var device in ubinq.Devices)
                {
                    // A device matches when any of its addresses is the host of an entry's Url.
                    // Entries with a null Url never match, because UrlHasHost returns false for
                    // them.
                    var fromMi = devicesList.FirstOrDefault(y => device.Addresses.Any(x => UrlHasHost(y.Url, x.IpAddress.ToString())));
                    if (fromMi != null)
                    {
                        fromMi.Name = device.Hostname;
                        if(fromMi.Manufacturer != null )
                        {
                            fromMi.Manufacturer = device.Firmware;
                        }
                        // The MAC comes from the first IPv4 address. If the device has only IPv6
                        // addresses, MacAddress becomes null.
                        fromMi.MacAddress = device.Addresses.FirstOrDefault(y =>  y.IpAddress.AddressFamily == AddressFamily.InterNetwork)?.MacAddress.ToString();
                        fromMi.SerialNumber = device.SSID;
                        fromMi.Model = device.Platform;
                        fromMi.IPAddress = device.Addresses.Select(y => y.IpAddress.ToString())?.ToList();
                    }else
                    {
                        fromMi = new DiscoverredDevice();
                        fromMi.Name = device.Hostname; 
                        if(fromMi.Manufacturer != null)
                        {
                            fromMi.Manufacturer = device.Firmware;
                        }
                        // A device without an IPv4 address gets a null Url. Such an entry can only
                        // be found later through its IPAddress list, since the SNMP step requires
                        // a non-null Url.
                        fromMi.Url = device.Addresses.FirstOrDefault(y => y.IpAddress.AddressFamily == AddressFamily.InterNetwork)?.IpAddress?.ToString();
                        fromMi.MacAddress = device.Addresses.FirstOrDefault(y => y.IpAddress.AddressFamily == AddressFamily.InterNetwork)?.MacAddress.ToString();
                        fromMi.SerialNumber = device.SSID;
                        fromMi.Model = device.Platform;
                        fromMi.IPAddress = device.Addresses.Select(y => y.IpAddress.ToString())?.ToList();
                        devicesList.Add(fromMi);
                    }
                }
            }else
            {
                 if(!isTest){
                        GlobalData.logger?.LogDebug("  DeviceDiscovery conf devs " + ubinq.IsDone.ToString() + " " + (ubinq.Devices != null).ToString());
                    }
            }
            SnmpRecognizer? snmpRec = recognizers.FirstOrDefault(x => x is SnmpRecognizer) as SnmpRecognizer;
            if(snmpRec.IsDone && snmpRec.Devices != null && snmpRec.Devices.Count > 0)
            {
                Console.WriteLine("128");
                if(!isTest){
                    // A serialization failure here is swallowed so that debug logging cannot abort
                    // the merge.
                    try{
                        GlobalData.logger?.LogDebug("snmp conf devs " + System.Text.Json.JsonSerializer.Serialize<List<BasicData>>(snmpRec.Devices));
                    }catch (Exception ex) {}
                    
                }else{Console.WriteLine("snmp conf devs " + snmpRec.Devices.Count.ToString());}
                foreach (var device in snmpRec.Devices)
                {
                    Console.WriteLine("11");
                    var fromMi = devicesList.FirstOrDefault(y => y.Url != null && UrlHasHost(y.Url, device.Ip.Address.ToString()));
                    if (fromMi != null)
                    {
                        // If enrichment throws, the entry keeps whatever fields were already
                        // written and is not added a second time. The error is only written to the
                        // console.
                        try
                        {
                            fromMi.IPAddress = new List<string>(){device.Ip.Address.ToString()};
                            // Devices that need credentials only get the flag and, when known, a
                            // type, so the name and details from earlier sources are kept. Devices
                            // without credentials overwrite name, type and InfoJson with the SNMP
                            // summary.
                            if(device.IsWithCredentials)
                            {
                                Console.WriteLine("12");
                                fromMi.IsWithCredentials = true;
                                if (device.Type != BaseType.None)
                                {
                                    fromMi.DeviceType = device.Type.ToString();
                                }
                            }
                            else
                            {
                                Console.WriteLine("12");
                                fromMi.Name = device.Name;
                                fromMi.DeviceType = device.Type.ToString();
                                fromMi.InfoJson = Newtonsoft.Json.JsonConvert.SerializeObject(new BasicJsonData()
                                {
                                    Contract=device.Contract,
                                    Description = device.Description,
                                    FeaturesJson = device.FeaturesJson,
                                    Location = device.Location,
                                    SysServices = device.SysServices,
                                    UpTime = device.UpTime
                                });
                            }
                            if (device.PrinterData != null)
                            {
                                Console.WriteLine("13");
                                // Firmware version goes to InfoXML if that is empty, otherwise to
                                // InfoJson if that is empty, and otherwise it is dropped. After
                                // the no-credentials branch InfoJson is already set, so only the
                                // InfoXML slot remains.
                                if(!string.IsNullOrEmpty(device.PrinterData.DeviceFirmWareVersion))
                                {
                                    if(string.IsNullOrEmpty(fromMi.InfoXML))
                                    {
                                        fromMi.InfoXML = device.PrinterData.DeviceFirmWareVersion;
                                    }else if(string.IsNullOrEmpty(fromMi.InfoJson))
                                    {
                                        fromMi.InfoJson = device.PrinterData.DeviceFirmWareVersion;
                                    }
                                }

                                if(!string.IsNullOrEmpty(device.PrinterData.DeviceSerialNumber))
                                {
                                    fromMi.SerialNumber = device.PrinterData.DeviceSerialNumber;
                                }
                                
                                if(!string.IsNullOrEmpty(device.PrinterData.DeviceModel))
                                {
                                    fromMi.Model = device.PrinterData.DeviceModel;
                                }
                            }
                        }catch (Exception ex)
                        {
                             Console.WriteLine("ex " + ex.Message);
                        }
                    }else
                    {
                        // The new entry uses the bare IP as Url, so later address matches
                        // against this address still find it.
                        fromMi = new DiscoverredDevice();
                        Console.WriteLine("14");
                        fromMi.Url = device.Ip.Address.ToString();
                        fromMi.IPAddress = new List<string>(){device.Ip.Address.ToString()};
                        Console.WriteLine("15");
                        
                        
                        fromMi.Name = device.Name;
                        if(device.IsWithCredentials)
                        {
                            fromMi.IsWithCredentials = true;
                            Console.WriteLine("16");
                            if (device.Type != BaseType.None)
                            {
                                fromMi.DeviceType = device.Type.ToString();
                            }
                        }
                        else
                        {
                            Console.WriteLine("16");
                            fromMi.DeviceType = device.Type.ToString();
                            fromMi.InfoJson = Newtonsoft.Json.JsonConvert.SerializeObject(new BasicJsonData()
                            {
                                Contract=device.Contract,
                                Description = device.Description,
                                FeaturesJson = device.FeaturesJson,
                                Location = device.Location,
                                SysServices = device.SysServices,
                                UpTime = device.UpTime
                            });
                        }
                        if (device.PrinterData != null)
                        {
                            Console.WriteLine("17");
                            if(!string.IsNullOrEmpty(device.PrinterData.DeviceFirmWareVersion))
                            {
                                if(string.IsNullOrEmpty(fromMi.InfoXML))
                                {
                                    fromMi.InfoXML = device.PrinterData.DeviceFirmWareVersion;
                                }else if(string.IsNullOrEmpty(fromMi.InfoJson))
                                {
                                    fromMi.InfoJson = device.PrinterData.DeviceFirmWareVersion;
                                }
                            }

                            if(!string.IsNullOrEmpty(device.PrinterData.DeviceSerialNumber))
                            {
                                fromMi.SerialNumber = device.PrinterData.DeviceSerialNumber;
                            }
                            
                            if(!string.IsNullOrEmpty(device.PrinterData.DeviceModel))
                            {
                                fromMi.Model = device.PrinterData.DeviceModel;
                            }
                        }
                        
                        devicesList.Add(fromMi);
                    }
                    
                }
            }else
            {
                 if(!isTest){
                        GlobalData.logger?.LogDebug("SnmpRecognize conf devs " + snmpRec.IsDone.ToString() + " " + (snmpRec.Devices != null).ToString());
                    }
            }
            Console.WriteLine("10");
            DiscoveryFritzBox? fritzBox = recognizers.FirstOrDefault(x => x is DiscoveryFritzBox) as DiscoveryFritzBox;
            // Devices here is an array, which is why the count check uses Length. The whole array
            // is printed to the console before merging.
            if(fritzBox !=null && fritzBox.IsDone && fritzBox.Devices != null && fritzBox.Devices.Length>0)
            {
                Console.WriteLine("fritz box " + System.Text.Json.JsonSerializer.Serialize<InternetGatewayDevice[]>(fritzBox.Devices));
                foreach (var device in fritzBox.Devices)
                {
                    // The candidate entry is built from location data first. When no existing
                    // entry matches, it is the record that gets added.
                    var evt = new DiscoverredDevice()
                    {
                        IPAddress = device.Locations != null ? device.Locations.Select(y=> y.Host.ToString()).ToList() : null,
                        Name = device.Server,
                        PresentationUri = device.PreferredLocation.ToString(),
                        Url = device.PreferredLocation.ToString(),
                        Port = device.SecurityPort == null ? null : new List<int>() { device.SecurityPort.Value }
                    };
                    DiscoverredDevice d = evt;
                    var fromFb = devicesList.FirstOrDefault(y => y.IPAddress.Any(x => d.IPAddress.Contains(x)) || y.Url != null && d.Url == y.Url );
                    if (fromFb != null)
                    {
                        // A matched entry without a UPnP description is left unchanged, so the
                        // gateway's location data is discarded in that case.
                        if(device.UPnPDescription != null)
                        {
                            fromFb.Name = device.UPnPDescription?.FriendlyName;
                            fromFb.DeviceType = "InternetGatewayDevice " + (device.UPnPDescription != null ? device.UPnPDescription?.DeviceType : "");
                            fromFb.Manufacturer = device.UPnPDescription?.Manufacturer;
                            fromFb.PresentationUri = device.UPnPDescription?.PresentationURL;
                            fromFb.Model = device.UPnPDescription?.ModelDescription;
                            // Falls back to ModelNumber when SerialNumber is null or empty.
                            fromFb.SerialNumber = !string.IsNullOrEmpty(device.UPnPDescription?.SerialNumber) ? device.UPnPDescription?.SerialNumber : device.UPnPDescription.ModelNumber;
                            fromFb.ServicesLink = device.UPnPDescription?.ModelURL;
                            fromFb.DeviceDescripton = device.UPnPDescription?.ModelDescription;
                            // InfoJson is replaced by the entire gateway record serialized,
                            // discarding any SNMP summary stored there earlier.
                            fromFb.InfoJson = Newtonsoft.Json.JsonConvert.SerializeObject(device);
                        }
                    }else
                    {
                        // An unmatched gateway is added even without a description, carrying only
                        // the host, server name, location URL and port taken from its locations.
                        if(device.UPnPDescription != null)
                        {
                            d.Name  = device.UPnPDescription?.FriendlyName;
                            d.DeviceType = "InternetGatewayDevice "+(device.UPnPDescription != null ? device.UPnPDescription?.DeviceType : "");
                            d.Manufacturer = device.UPnPDescription?.Manufacturer;
                            d.PresentationUri = device.UPnPDescription?.PresentationURL;
                            d.Model = device.UPnPDescription?.ModelDescription;
                            d.SerialNumber = !string.IsNullOrEmpty(device.UPnPDescription?.SerialNumber) ? device.UPnPDescription?.SerialNumber : device.UPnPDescription.ModelNumber;
                            d.ServicesLink = device.UPnPDescription?.ModelURL;
                            d.DeviceDescripton = device.UPnPDescription?.ModelDescription;
                            d.InfoJson = Newtonsoft.Json.JsonConvert.SerializeObject(device);
                        }
                        Console.WriteLine("102");
                        devicesList.Add(d);
                    }
                }
            }
            Console.WriteLine("11");
            
        }
        // The count logged here is the final merged total: entries added by each source minus
        // nothing, since the merge never removes any.
        Console.WriteLine("disc dev " + devicesList.Count.ToString());
        return devicesList;
    }

    private List<string> CanTransform(string[] strings)
    {
        List<string> ipAddresses = new List<string>();
        for (int i = 0; i < strings.Length; i++)
        {
            Uri? vs = null;
            try
            {
                // The Uri constructor throws on relative or malformed strings. Catching that skips
                // only this element and leaves the rest of the array to be processed.
                vs = new Uri(strings[i]);
            }
            catch
            {
                continue;
            }
            IPAddress _ip = null;
            if(vs != null && IPAddress.TryParse(vs!.Host, out _ip))
            {
                if(_ip != null)
                {
                    // Only the two IP families add an entry. Anything else TryParse might produce
                    // falls through without adding anything.
                    switch (_ip!.AddressFamily)
                    {
                        case AddressFamily.InterNetwork:
                            ipAddresses.Add(vs.Host);
                            break;
                        case AddressFamily.InterNetworkV6:
                            ipAddresses.Add(vs.Host);
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        return ipAddresses;
    }

    private static bool UrlHasHost(string? url, string ip)
    {
        if (url == null) return false;
        if (url == ip) return true;
        // The parsed host is compared in IPAddress's canonical string form, but ip itself is not
        // parsed. The caller must pass ip in that same canonical form for a URL match to succeed.
        return Uri.TryCreate(url, UriKind.Absolute, out var u)
            && IPAddress.TryParse(u.Host, out var h)
            && h.ToString() == ip;
    }
}

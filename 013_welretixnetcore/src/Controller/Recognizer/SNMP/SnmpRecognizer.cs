/*
 * Finds SNMP agents on the local network by broadcasting discovery requests to UDP port 161 and
 * identifies each agent by walking its system group. Start runs the discovery rounds on a
 * background task, and DiscovererAgentFound collects every responding endpoint in _basicDevices,
 * tagged with whatever version _currCode held when the reply came. Start then queries each
 * endpoint with GetInfo, fills Devices and sets IsDone. GetInfo turns the walk into a BasicData
 * through GetSysData and classifies it, first from its description via GetBasicDevice and then by
 * probing further OIDs; printers, routers and switches go to their hardware helpers.
 * GetInfoForAllDevices queries a given list in parallel, while GetInfoForDevice finds one device
 * by host name with Find and reads it through TryFindAll with decrypted credentials.
 */
using welreTix.netcore.Data.RemoteObjects.SNMPDevice;
using welreTix.netcore.Data.Vault;
using welreTix.netcore.Data;
using welreTix.netcore.DeviceInfo.HardwareLibrary;
using welreTix.netcore.DeviceInfo.HardwareLibrary.Windows;
using Newtonsoft.Json;
using welreTix.netcore.Controller.Recognizer.SNMP.Oids;
using Microsoft.Extensions.Logging;
using welreTix.netcore.Controller.Recognizer;
using welreTix.netcore.DeviceInfo.HardwareLibrary.Snmp;
using System.Collections.Concurrent;
using welreTix.netcore.DeviceInfo.HardwareLibrary.Snmp.Messaging;
using System.Net;
using welreTix.netcore.DeviceInfo.HardwareLibrary.Snmp.Base;
using welreTix.netcore.DeviceInfo.HardwareLibrary.Snmp.Enums;
using System.Data;
using System.Security;
using welreTix.netcore;
using welreTix.netcore.Enum;

namespace welreTix.netcore.Controller.Recognizer.SNMP
{
    /// <summary>
    /// Start returns at once. Only IsDone signals that a scan has finished, and Devices holds its
    /// results after that.
    /// </summary>
    public class SnmpRecognizer : IRecognizer
    {
        private bool _scanned;
        private bool _getterd;
        /// <summary>
        /// Holds every agent heard by DiscovererAgentFound, one entry per address and port, each
        /// with the version rounds it answered. Entries are only ever added, so agents from earlier
        /// Start or Find calls stay in it.
        /// </summary>
        private ConcurrentBag<SNMPBaseDevice> _basicDevices { get; set; }
        /// <summary>
        /// Start replaces this with a new list just before it queries the discovered agents, so the
        /// list fills in while the scan is still running.
        /// </summary>
        public List<BasicData> Devices { get; set; }
        /// <summary>
        /// Start's background task sets this when it ends, including when a V3, V2 or V1 round
        /// throws or Stop has cancelled the scan.
        /// </summary>
        public bool IsDone { get; set; }
        /// <summary>
        /// DiscovererAgentFound records this version for each reply. Start, Find and TryFindAll set
        /// it before their rounds, and TryFindAll's v2 path also uses it as the query version.
        /// </summary>
        private VersionCode _currCode = VersionCode.V3;

        /// <summary>
        /// Created once per instance and cancelled only by Stop. After Stop, any later Start ends
        /// at its first round, because awaiting Task.Run with an already-cancelled token throws.
        /// </summary>
        private CancellationTokenSource _source = new();
        public SnmpRecognizer()
        {
            Devices = new();
            _basicDevices = new();
        }


        public void Start()
        {
            Discoverer discoverer = new Discoverer();
            // The handler tags each reply with _currCode. The first, V3, round does not set it and
            // relies on _currCode still being V3, its initial value.
            discoverer.AgentFound += DiscovererAgentFound;
            Task.Factory.StartNew(async () =>
            {
                _getterd = false;
                CancellationTokenSource cancellationTokenSource = new();
                try
                {
                    // The token only stops this round from starting if Stop has already been
                    // called. A DiscoverAsync that is already running gets no token and is not
                    // interrupted.
                    await Task.Run(async () =>
                    {
                        // Rounds run in the order V3, V2U, V2, V1. An exception in the V3, V2 or
                        // V1 round sets IsDone and ends the task. An exception in the V2U
                        // round is ignored and the next round still runs.
                        await discoverer.DiscoverAsync(VersionCode.V3, new IPEndPoint(IPAddress.Broadcast, 161), default, 6000);

                    }, _source.Token);
                }
                catch
                {
                    IsDone = true;
                    return;
                }

                await Task.Delay(1000);
                _currCode = VersionCode.V2U;
                try
                {
                    await Task.Run(async () =>
                    {
                        await discoverer.DiscoverAsync(VersionCode.V2U, new IPEndPoint(IPAddress.Broadcast, 161), new OctetString("public"), 6000);

                    }, _source.Token);
                }
                catch
                {

                }

                await Task.Delay(1000);
                _currCode = VersionCode.V2;
                try
                {
                    await Task.Run(async () =>
                    {
                        await discoverer.DiscoverAsync(VersionCode.V2, new IPEndPoint(IPAddress.Broadcast, 161), new OctetString("public"), 6000);

                    }, _source.Token);
                }
                catch
                {
                    IsDone = true;
                    return;
                }

                await Task.Delay(1000);
                _currCode = VersionCode.V1;
                try
                {
                    await Task.Run(async () =>
                    {
                        await discoverer.DiscoverAsync(VersionCode.V1, new IPEndPoint(IPAddress.Broadcast, 161), new OctetString("public"), 6000);

                    }, _source.Token);
                }
                catch
                {
                    IsDone = true;
                    return;
                }
                _getterd = true;

                // Each agent is read with the versions it answered except V3, in the order they
                // were recorded. The first version that yields data wins. For example, an agent
                // tagged [V2U, V1] is tried with V2U, and with V1 only if V2U returns null.
                if (_basicDevices.Count > 0)
                {
                    Devices = new();
                    foreach (SNMPBaseDevice device in _basicDevices)
                    {
                        var worked = false;
                        foreach (VersionCode value in device.Code.Where(y => y != VersionCode.V3))
                        {
                            var basic = await GetInfo(device.IPEnd, value);
                            if (basic != null)
                            {
                                Devices.Add(basic);
                                worked = true;
                                break;
                            }

                        }
                        // Agents that answered V3 and got no data from any other version are not
                        // queried here. Instead they get a placeholder with the reverse-DNS host
                        // name and IsWithCredentials set. Agents that never answered V3 and failed
                        // every other version are left out of Devices.
                        if (!worked && device.Code.Contains(VersionCode.V3))
                        {
                            Console.WriteLine("device tnmt");
                            string hostName = null;
                            try
                            {
                                // If the reverse lookup fails, hostName stays null and the
                                // placeholder is still added.
                                var Iphost = Dns.GetHostByAddress(device.IPEnd.Address);
                                if (Iphost != null)
                                    hostName = Iphost.HostName;
                            }
                            catch { }
                            welreTix.netcore.DeviceInfo.HardwareLibrary.Windows.APRTable table = new();
                            var list = table.GetAPRTable();
                            var dev = list.FirstOrDefault(y => y.IPAddress == device.IPEnd.Address.ToString());
                            if (dev != null)
                            {
                                var mac = dev.MacAddress;
                                try
                                {
                                    var ven = GlobalData.Vendors.GetManufacturer(dev.MacAddress);
                                }
                                catch { }
                            }
                            Devices.Add(new BasicData { Version = VersionCode.V3, Name = hostName, Ip = device.IPEnd, IsWithCredentials = true});
                        }
                        // Stop is honoured between agents. The loop ends after the current agent,
                        // and Devices keeps the entries made so far.
                        if (_source.Token.IsCancellationRequested)
                        {
                            IsDone = true;
                            return;
                        }
                    }
                }


                IsDone = true;
            });
        }

        /// <summary>
        /// Queries every V3 entry in infos with its stored credentials, up to eight at a time. It
        /// returns one BasicData per entry, in the order the queries finish. Entries that are not
        /// V3, or that return nothing on both tries, come back as a bare record with only Ip,
        /// Version and DeviceId. Returns null if the thread pool minimums cannot be read or raised.
        /// </summary>
        internal async Task<List<BasicData>> GetInfoForAllDevices(List<SnmpDeviceInfo> infos, CancellationToken token)
        {
            try
            {
                // Adds 8 to each pool minimum, matching the parallelism below. Eight bodies that
                // block in the synchronous Methods.Walk then get threads without waiting for the
                // pool's gradual thread injection.
                ThreadPool.GetMinThreads(out int minWorker, out int minIOC);
                ThreadPool.SetMinThreads(minWorker + 8, minIOC + 8);
            }
            catch
            {
                return null;
            }

            var options = new ParallelOptions
            {
                CancellationToken = token,
                MaxDegreeOfParallelism = 8
            };

            var testObject = new List<BasicData>();

            await Parallel.ForEachAsync(infos, options, async (info, ct) =>
            {
                BasicData basic = null;
                if (info.Code == VersionCode.V3)
                {
                    // Password holds the auth and privacy secrets joined by the delimiter.
                    // "abc!#Password#!xyz" gives ["abc","xyz"], "abc!#Password#!" gives
                    // ["abc",""], and a null or undelimited password gives two nulls, so its text
                    // is not used at all. Parts after a second delimiter are ignored.
                    string[] pwd = (info.Password != null) ? (info.Password.Contains("!#Password#!")) ? info.Password.Split("!#Password#!") : new string[2] : new string[2];

                    // Following those examples, two filled parts give AuthPriv, an empty second
                    // part gives AuthNoPriv, and two nulls give NoAuthNoPriv.
                    SNMPV3Security security = GetSecEnum(pwd);


                    SecureString securePWd = GetSecureString(pwd[0]);
                    SecureString phrase = GetSecureString(pwd[1]);
                    // An empty user name defaults to "Admin", and the default is written back into
                    // the caller's info object.
                    if (string.IsNullOrEmpty(info.UserName))
                    {
                        info.UserName = "Admin";
                    }

                    // The query goes to the stored port. If it returns null, the same call is made
                    // once more.
                    basic = await GetInfo(new(IPAddress.Parse(info.IpAddress), info.Port), info.Code, "public",
                    security, info.UserName, securePWd, phrase);
                    if (basic == null)
                    {
                        basic = await GetInfo(new(IPAddress.Parse(info.IpAddress), info.Port), info.Code, "public", security, info.UserName, securePWd, phrase);
                    }
                }


                if (basic == null)
                {

                    // List<T> is not thread-safe, so every add from the parallel bodies goes
                    // through this lock.
                    lock (testObject) { testObject.Add(new() { Ip = new(IPAddress.Parse(info.IpAddress), info.Port), Version = info.Code, DeviceId = info.DeviceID }); }
                }
                else
                {
                    basic.DeviceId = info.DeviceID;
                    lock (testObject) { testObject.Add(basic); }
                }
            });
            return testObject;  
        }

        /// <summary>
        /// pwd must have at least two elements. Only pwd[0] being non-null decides on
        /// authentication, so an empty auth part still counts: ["", null] gives AuthNoPriv.
        /// </summary>
        private SNMPV3Security GetSecEnum(string[] pwd)
        {
            if (pwd[0] != null && !string.IsNullOrEmpty(pwd[1]))
            {
                return SNMPV3Security.AuthPriv;
            }
            else if (pwd[0] != null)
            {
                return SNMPV3Security.AuthNoPriv;
            }

            return SNMPV3Security.NoAuthNoPriv;
        }

        /// <summary>
        /// Copies v into a new SecureString one character at a time. An empty string gives an empty
        /// SecureString and null gives null, so the split parts can be passed straight through.
        /// </summary>
        private SecureString GetSecureString(string v)
        {
           if(!string.IsNullOrEmpty(v))
            {
                SecureString securePWd = new();
                foreach (char xc in v)
                {
                    securePWd.AppendChar(xc);
                }
                return securePWd;
            }
           else
            {
                if(v is not null)
                    return new SecureString();
                return null;
            }
        }

        /// <summary>
        /// Walks the system group of the agent at iPEnd and returns a BasicData describing it. The
        /// description decides the type first; if that fails and the agent reported a MIB object
        /// id, two single-OID gets choose between printer, router and switch. The defaults make an
        /// unauthenticated query with community "public".
        /// </summary>
        private async Task<BasicData> GetInfo(IPEndPoint iPEnd, VersionCode type,
            string pblic = "public", SNMPV3Security security = SNMPV3Security.NoAuthNoPriv, 
            string userName = "Admin", SecureString password = null, SecureString priv = null ,
            SNMPV3AuthenticationProvider auth = SNMPV3AuthenticationProvider.MD5, SNMPV3PrivacyProvider provider = SNMPV3PrivacyProvider.AES)
        {
            List<Variable> variables = new();
            List<Variable> ints = Methods.Walk(new ObjectIdentifier("1.3.6.1.2.1.1"), pblic, iPEnd, type, WalkMode.Default,
                security, userName, password, priv, 6000, auth, provider);

            foreach (var item in new[] { SystemOid.SysDescription, SystemOid.SysUpTime, SystemOid.SysContact, SystemOid.SysName, SystemOid.SysLocation, 
                SystemOid.SysMibLib })
            {
                variables.Add(new Variable(new ObjectIdentifier(item)));
            }
            ints = Methods.Walk(new ObjectIdentifier("1.3.6.1.2.1.1"), pblic, iPEnd, type, WalkMode.Default,
                security, userName, password, priv, 6000, auth, provider);

            GlobalData.logger.LogInformation("Recognizer GetInfo BEFORE LOG !!!!!!!!!!");
            // A null or empty walk ends with null. Start then tries the agent's next version, and
            // GetInfoForAllDevices retries once.
            if (ints != null && ints.Count > 0)
            {
                var sysData = GetSysData(ints);

                GlobalData.logger.LogInformation("Recognizer GetInfo LOG !!!!!!!!!!");
                // The serialized data is written to the device error log as a trace. The returned
                // task is discarded, so logging does not delay the query, and a serialization
                // error is only logged.
                try
                {
                    var helper = JsonConvert.SerializeObject(sysData);
                    if (!string.IsNullOrEmpty(helper))
                    {
                        _ = DeviceLoggingController.AddDeviceErrorLog("Recognizer GetInfo", helper);
                    }
                }
                catch (Exception a)
                {
                    GlobalData.logger.LogError($"Recognizer GetInfo {a}");
                }
                // Ip and Version are set here because GetSysData builds the object from the walked
                // variables alone.
                sysData.Ip = iPEnd;
                sysData.Version = type;
                // Item1 holds the first part of the description, or the whole text, and Item2
                // holds the type found in it (see GetBasicDevice).
                var hello = GetBasicDevice(sysData.Description);
                // When the description gives no type, the full data is logged again before the OID
                // probes below, with an extra entry when a MIB object id is present.
                if(hello.Item2 == null)
                {
                    var helper = JsonConvert.SerializeObject(sysData);
                    if(sysData.GetMIBString() != null)
                        _ = DeviceLoggingController.AddDeviceErrorLog("Recognizer GetMIBInfo", helper);
                    if (!string.IsNullOrEmpty(helper))
                    {
                        _ = DeviceLoggingController.AddDeviceErrorLog("Recognizer GetFullInfo", helper);
                    }
                }
                if (hello.Item1 != null && hello.Item2 != null)
                {
                    GlobalData.logger.LogError("type " + hello.Item2.Value.ToString() + " " + sysData.Description);
                    // The printer helper builds a printer's result entirely. Routers and switches
                    // keep this BasicData and add their features as JSON. SecurepointUTM and every
                    // other type, such as AXISCamera or SophosUTM, return the system data without
                    // Type being set here.
                    switch (hello.Item2.Value)
                    {
                        case BasicDeviceType.Printer:
                            sysData.Type = BaseType.Printer;
                            return await DeviceInfo.HardwareLibrary.Snmp.Printers.SNMPHelper.Printer.GetPrinter(sysData);
                        case BasicDeviceType.Router:
                            sysData.Type = BaseType.Router;
                            sysData.FeaturesJson = await DeviceInfo.HardwareLibrary.Snmp.Router.Router.GetRouter(iPEnd, type);
                            return sysData;
                        case BasicDeviceType.Switch:
                            sysData.Type = BaseType.Switch;
                            sysData.FeaturesJson = await DeviceInfo.HardwareLibrary.Snmp.Switcher.Switches.GetSwitch(iPEnd, type);
                            return sysData;
                        case BasicDeviceType.SecurepointUTM:
                        default:
                            return sysData;
                    }
                }
                else
                {
                    // Fallback classification runs only when GetSysData stored a MIB string.
                    // Otherwise the plain system data is returned.
                    if(sysData.GetMIBString() != null)
                    {
                        // Any value returned for this OID marks the agent as a printer. Both
                        // probes send community "public" with no auth or privacy passwords,
                        // whatever credentials this call was given.
                        var res = Methods.Get(new List<Variable> { new Variable(new ObjectIdentifier("1.3.6.1.2.1.43.5.1.1.1.1")) },"public",
                                            iPEnd, type, security, userName, null, null, 6000, SNMPV3AuthenticationProvider.MD5, SNMPV3PrivacyProvider.AES, false);
                        if (res != null && res.Count > 0)
                        {
                            sysData.Type = BaseType.Printer;
                            return await DeviceInfo.HardwareLibrary.Snmp.Printers.SNMPHelper.Printer.GetPrinter(sysData);
                        }
                        // If no printer value comes back, this OID decides between router and
                        // switch. When it returns no value, the plain system data is returned.
                        res = Methods.Get(new List<Variable> { new Variable(new ObjectIdentifier("1.3.6.1.2.1.4.1.0")) }, "public", iPEnd, type, security, userName, null, null, 6000, SNMPV3AuthenticationProvider.MD5, SNMPV3PrivacyProvider.AES, false);
                        if (res != null && res.Count > 0 && res[0].Data != null)
                        {
                            // If ToBytes gives null, none of the returns below is reached and the
                            // method ends with null.
                            var helper = res[0].Data?.ToBytes();
                            if (helper != null)
                            {
                                // A one-byte value of 1 gives Router, and any other one-byte value
                                // gives Switch. A longer value is judged by its text: a "2"
                                // anywhere gives Switch, anything else Router.
                                sysData.Type = (helper.Length == 1) ? (helper[0] == 1) ? BaseType.Router : BaseType.Switch : (res[0].Data.ToString().Contains("2") == true) ? BaseType.Switch : BaseType.Router;
                                if (sysData.Type == BaseType.Router)
                                {
                                    sysData.FeaturesJson = await DeviceInfo.HardwareLibrary.Snmp.Router.Router.GetRouter(iPEnd, type);

                                }
                                else
                                {
                                    sysData.FeaturesJson = await DeviceInfo.HardwareLibrary.Snmp.Switcher.Switches.GetSwitch(iPEnd, type);
                                }
                                // The device is marked as needing credentials when a V3 query
                                // produced no router or switch features.
                                sysData.IsWithCredentials = (sysData.FeaturesJson == null && type == VersionCode.V3);
                                return sysData;
                            }
                        }
                        else
                        {
                            return sysData;
                        }
                    }
                    else
                    {
                        return sysData;
                    }
                }


            }
            return null;
        }

        /// <summary>
        /// Builds a BasicData by matching each variable's OID string exactly against the SystemOid
        /// constants; a missing variable leaves its property null. Returns null if anything outside
        /// the MIB step throws.
        /// </summary>
        private BasicData GetSysData(List<Variable> result)
        {
            BasicData data = new();

            try
            {
                var name = result.FirstOrDefault(y => y.Id.ToString() == SystemOid.SysName);

                if (name != null)
                {
                    data.Name = name.Data?.ToString();
                }
                data.Description = result.FirstOrDefault(y => y.Id.ToString() == SystemOid.SysDescription)?.Data?.ToString();
                // UpTime is set only when the raw value has bytes, and then from the value's text
                // form.
                byte[] bytes = result.FirstOrDefault(y => y.Id.ToString() == SystemOid.SysUpTime)?.Data?.ToBytes();
                if (bytes != null && bytes.Length > 0)
                {
                    data.UpTime = result.FirstOrDefault(y => y.Id.ToString() == SystemOid.SysUpTime)?.Data?.ToString();
                }
                data.Location = result.FirstOrDefault(y => y.Id.ToString() == SystemOid.SysLocation)?.Data?.ToString();
                data.Contract = result.FirstOrDefault(y => y.Id.ToString() == SystemOid.SysContact)?.Data?.ToString();
                var mib = result.FirstOrDefault(y => y.Id.ToString() == SystemOid.SysMibLib)?.Data?.ToString();
                try
                {
                    // A leading dot is dropped, so ".1.2.3" becomes "1.2.3". Building the
                    // ObjectIdentifier acts as the check: a string it rejects throws into the
                    // catch, and no MIB string is stored.
                    mib = (!string.IsNullOrEmpty(mib) && mib.StartsWith(".")) ? mib.Substring(1, mib.Length - 1) : mib;
                    if (new ObjectIdentifier(mib) != null)
                    {
                        data.SetMibString(mib);
                    }
                }
                catch (Exception )
                {
                    GlobalData.logger.LogError("this device " + data.Description + " hasnt mib");
                }

                return data;
            }
            catch (Exception er)
            {
                return null;
            }
        }

        /// <summary>
        /// Runs for each discovery reply. An agent already seen at the same address and port gets
        /// _currCode added to its version list if the version is not there yet. A new agent is
        /// added with that single version. For example, an agent answering the V2U and V1 rounds
        /// ends with Code [V2U, V1].
        /// </summary>
        private void DiscovererAgentFound(object sender, AgentFoundEventArgs e)
        {
            Console.WriteLine("found");
            var baseDev = _basicDevices.FirstOrDefault(y => y.IPEnd.Address.ToString() == e.Agent.Address.ToString() && y.IPEnd.Port == e.Agent.Port);
            if (baseDev != null)
            {
                if (!baseDev.Code.Contains(_currCode))
                {
                    baseDev.Code.Add(_currCode);
                }
            }
            else
            {
                try
                {
                    _basicDevices.Add(new() { Code = new() { _currCode }, IPEnd = e.Agent });
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Cancels the shared source. Rounds in Start that have not yet started throw and end the
        /// task, and the per-agent loop stops after its current agent.
        /// </summary>
        public void Stop()
        {
            _source.Cancel();
        }

        /// <summary>
        /// Reads one device at ipAddr or, when deviceName is given, at the address Find returns for
        /// that name; deviceName takes precedence. v2 selects an unauthenticated query, otherwise
        /// V3 with the credentials in cred.Cred. Returns null if neither argument is given or the
        /// name is not found.
        /// </summary>
        internal async Task<BasicData> GetInfoForDevice(BaseRemoteModel cred, string deviceName, int dType, bool v2, string ipAddr = null)
        {
            if (ipAddr == null && deviceName == null)
            {
                return null;
            }
            string thisIp;
            if (deviceName == null)
            {
                thisIp = ipAddr;
            }
            else
            {
                thisIp = await Find(deviceName, v2);
                if (thisIp == null)
                {
                    return null;
                }

                // With v2 the V3 round comes last, so _currCode is V3 here only when the name
                // matched in that final round. Both password and phrase are then required, and
                // without them this throws instead of returning null.
                if (_currCode == VersionCode.V3 & v2)
                {
                    if (string.IsNullOrEmpty(cred.Cred.Password) || string.IsNullOrEmpty(cred.Cred.Phrase))
                    {
                        throw new VersionNotFoundException("Version3");
                    }
                }
            }

            return await TryFindAll(thisIp, cred.Cred, dType, v2);
        }

        /// <summary>
        /// Queries thisIp on port 161. Without v2, this is an AuthPriv V3 query as "Admin" with the
        /// decrypted password and phrase; both must be non-empty, and any failure, including
        /// decryption, returns null. With v2, the query uses whatever _currCode holds at that
        /// point, with no authentication.
        /// </summary>
        private async Task<BasicData> TryFindAll(string thisIp, CredentialsBase cred, int dType, bool v2)
        {
            BasicData data;
            if (!v2)
            {
                if (string.IsNullOrEmpty(cred.Password) || string.IsNullOrEmpty(cred.Phrase))
                {
                    return null;
                }
                try
                {
                    var password = TransformDecr(cred.Password);
                    var secpassword = TransformDecr(cred.Phrase);
                    _currCode = VersionCode.V3;
                    // The stored providers are used only when an authentication provider is set.
                    // In that case a missing privacy provider makes .Value throw, and the catch
                    // returns null. Otherwise GetInfo's defaults, MD5 and AES, apply.
                    if (cred.SNMPV3AuthenticationProvider is not null)
                    {
                        data = await GetInfo(new(IPAddress.Parse(thisIp), 161), _currCode,
                        "public", SNMPV3Security.AuthPriv, "Admin", GetSecureString(password), GetSecureString(secpassword), cred.SNMPV3AuthenticationProvider.Value, cred.SNMPV3PrivacyProvider.Value);
                    }
                    else
                    {
                        data = await GetInfo(new(IPAddress.Parse(thisIp), 161), _currCode,
                        "public", SNMPV3Security.AuthPriv, "Admin", GetSecureString(password), GetSecureString(secpassword));
                    }
                }
                catch (Exception)
                {
                    return null;
                }
            }
            else
            {
                data = await GetInfo(new(IPAddress.Parse(thisIp), 161), _currCode,
                    "public", SNMPV3Security.NoAuthNoPriv, "Admin");
            }


            // Additional data is fetched only after a successful query, and only when GetSpecs
            // lists variables for the device type dType.
            if (data != null)
            {
                List<Variable> specs = GetSpecs((BasicDeviceType)dType);

                if (specs.Count > 0)
                {
                    string spec = await GetAdditionalData(thisIp, cred, specs);
                    if (spec != null)
                        data.SetAdditionalData(spec);
                }
            }

            return data;
        }

        private async Task<string> GetAdditionalData(string thisIp, CredentialsBase cred, List<Variable> specs)
        {
            while (specs.Count > 0)
            {
            }
            return null;
        }

        private List<Variable> GetSpecs(BasicDeviceType dType)
        {
            return new();
        }

        /// <summary>
        /// Runs discovery rounds on a new Discoverer, each followed by a two-second wait. After
        /// each round it looks for an agent in _basicDevices whose reverse-DNS host name contains
        /// deviceName, ignoring case; "PR" matches "printer-01.lan". It returns the first match's
        /// address, or null after the last round. _basicDevices keeps agents from earlier calls, so
        /// a match can come from an earlier scan.
        /// </summary>
        private async Task<string> Find(string deviceName, bool isV2)
        {
            Discoverer discoverer = new Discoverer();
            discoverer.AgentFound += DiscovererAgentFound;
            // With v2 the rounds run V2U, V2, V1 and then V3; otherwise V3 comes first, then V2U,
            // V2 and V1. _currCode is set before each round except the leading V3 round of the
            // second order, which keeps whatever value _currCode already held.
            if (isV2)
            {
                _currCode = VersionCode.V2U;
                await discoverer.DiscoverAsync(VersionCode.V2U, new IPEndPoint(IPAddress.Broadcast, 161), new OctetString("public"), 6000);
                await Task.Delay(2000);
                if (_basicDevices.Count > 0)
                {

                    // In this first lookup, a SocketException from the reverse lookup counts as no
                    // match. The later lookups call Dns.Resolve without that catch.
                    var dev = _basicDevices.FirstOrDefault(y => { try { return Dns.GetHostByAddress(y.IPEnd.Address.ToString()).HostName.ToLower().Contains(deviceName.ToLower()); } catch (System.Net.Sockets.SocketException) { return false; } });
                    if (dev != null)
                    {
                        return dev.IPEnd.Address.ToString();
                    }

                }
                _currCode = VersionCode.V2;
                await discoverer.DiscoverAsync(VersionCode.V2, new IPEndPoint(IPAddress.Broadcast, 161), new OctetString("public"), 6000);
                await Task.Delay(2000);
                if (_basicDevices.Count > 0)
                {

                    var dev = _basicDevices.FirstOrDefault(y => System.Net.Dns.Resolve(y.IPEnd.Address.ToString()).HostName.ToLower().Contains(deviceName.ToLower()));
                    if (dev != null)
                    {
                        return dev.IPEnd.Address.ToString();
                    }

                }

                _currCode = VersionCode.V1;
                await discoverer.DiscoverAsync(VersionCode.V1, new IPEndPoint(IPAddress.Broadcast, 161), new OctetString("public"), 6000);
                await Task.Delay(2000);
                if (_basicDevices.Count > 0)
                {

                    var dev = _basicDevices.FirstOrDefault(y => System.Net.Dns.Resolve(y.IPEnd.Address.ToString()).HostName.ToLower().Contains(deviceName.ToLower()));
                    if (dev != null)
                    {
                        return dev.IPEnd.Address.ToString();
                    }

                }

                _currCode = VersionCode.V3;
                await discoverer.DiscoverAsync(VersionCode.V3, new IPEndPoint(IPAddress.Broadcast, 161), new OctetString("public"), 6000);
                await Task.Delay(2000);
                if (_basicDevices.Count > 0)
                {

                    var dev = _basicDevices.FirstOrDefault(y => System.Net.Dns.Resolve(y.IPEnd.Address.ToString()).HostName.ToLower().Contains(deviceName.ToLower()));
                    if (dev != null)
                    {
                        return dev.IPEnd.Address.ToString();
                    }

                }
                return null;
            }
            else
            {
                await discoverer.DiscoverAsync(VersionCode.V3, new IPEndPoint(IPAddress.Broadcast, 161), new OctetString("public"), 6000);
                await Task.Delay(2000);
                if (_basicDevices.Count > 0)
                {

                    var dev = _basicDevices.FirstOrDefault(y => System.Net.Dns.Resolve(y.IPEnd.Address.ToString()).HostName.ToLower().Contains(deviceName.ToLower()));
                    if (dev != null)
                    {
                        return dev.IPEnd.Address.ToString();
                    }

                }
                _currCode = VersionCode.V2U;
                await discoverer.DiscoverAsync(VersionCode.V2U, new IPEndPoint(IPAddress.Broadcast, 161), new OctetString("public"), 6000);
                await Task.Delay(2000);
                if (_basicDevices.Count > 0)
                {

                    var dev = _basicDevices.FirstOrDefault(y => System.Net.Dns.Resolve(y.IPEnd.Address.ToString()).HostName.ToLower().Contains(deviceName.ToLower()));
                    if (dev != null)
                    {
                        return dev.IPEnd.Address.ToString();
                    }

                }

                _currCode = VersionCode.V2;
                await discoverer.DiscoverAsync(VersionCode.V2, new IPEndPoint(IPAddress.Broadcast, 161), new OctetString("public"), 6000);
                await Task.Delay(2000);
                if (_basicDevices.Count > 0)
                {

                    var dev = _basicDevices.FirstOrDefault(y => System.Net.Dns.Resolve(y.IPEnd.Address.ToString()).HostName.ToLower().Contains(deviceName.ToLower()));
                    if (dev != null)
                    {
                        return dev.IPEnd.Address.ToString();
                    }

                }

                _currCode = VersionCode.V1;
                await discoverer.DiscoverAsync(VersionCode.V1, new IPEndPoint(IPAddress.Broadcast, 161), new OctetString("public"), 6000);
                await Task.Delay(2000);
                if (_basicDevices.Count > 0)
                {

                    var dev = _basicDevices.FirstOrDefault(y => System.Net.Dns.Resolve(y.IPEnd.Address.ToString()).HostName.ToLower().Contains(deviceName.ToLower()));
                    if (dev != null)
                    {
                        return dev.IPEnd.Address.ToString();
                    }

                }
                return null;
            }
        }

        /// <summary>
        /// Base64-decodes data and decrypts the bytes with Utils.DecryptKey. A malformed or null
        /// input is rethrown as ArgumentNullException with the original message. An empty string
        /// decodes to no bytes and returns null, and a decryption failure becomes
        /// OperationException.
        /// </summary>
        private string TransformDecr(string data)
        {
            byte[] helper = null;
            try
            {
                helper = System.Convert.FromBase64String(data);
            }
            catch (Exception r)
            {
                throw new ArgumentNullException(r.Message);
            }
            if (helper != null && helper.Length > 0)
            {
                try
                {
                    data = Utils.DecryptKey(helper, "AgentDeviceKey");
                }
                catch (Exception a)
                {
                    throw new OperationException(a.Message);
                }
            }
            else
            {
                return null;
            }
            return data;
        }

        /// <summary>
        /// Lowercases and trims a system description, splits it into parts when its first character
        /// looks like a separator, and guesses a device type. Returns the first part or the whole
        /// text, the type, the third part, and the second part when no type was found.
        /// </summary>
        private static (string? dev, BasicDeviceType? type, string? ven, string? model) GetBasicDevice(string dev)
        {
            if (!string.IsNullOrEmpty(dev))
            {
                dev = dev.ToLower().Trim();
                // The first character counts as a separator when it is below '0', between ':' and
                // '@', an uppercase ASCII letter (absent after ToLower) or above 'z'. A digit, a
                // lowercase letter or any character from '[' to '`' goes to the else branch.
                if (dev[0] < '0' || (dev[0] > '9' && dev[0] < 'A') || (dev[0] > '@' && dev[0] < '[') || (dev[0] > 'z'))
                {
                    // For example, "|acme|switch|x200" splits on '|' into ["acme","switch","x200"]
                    // and gives ("acme", Switch, "x200", null). "|acme|cam|x200" matches no type,
                    // so the fourth element is "cam". With fewer than three parts, only the first
                    // part is returned.
                    var data = dev.Split(dev[0], StringSplitOptions.RemoveEmptyEntries);
                    if (data.Length > 2)
                    {
                        string isVen = data[0];
                        string isModl = (data.Length > 2) ? data[2] : null;
                        var basicDev = GetBasicDeviceType(dev, data[1].ToLower());
                        return (isVen, basicDev, isModl, (basicDev == null) ? data[1].ToLower() : null);
                    }
                    return (data[0], null, null, null);
                }
                else
                {
                    // Without a separator, the whole text is both the first element and the text
                    // searched for a type; "linux core switch 5.4" gives Switch.
                    return (dev, GetBasicDeviceType(dev, dev), null, null);
                }
            }

            return (null, null, null, null);
        }

        /// <summary>
        /// Checks data for keywords in a fixed order, and the first match wins: print, camera, utm
        /// or firewall, switch, router. So "print switch" gives Printer. dt, the whole description,
        /// only decides between SecurepointUTM and SophosUTM. Returns null when no keyword is
        /// found.
        /// </summary>
        private static BasicDeviceType? GetBasicDeviceType(string dt, string data)
        {
            if (data.Contains("print"))
            {
                return BasicDeviceType.Printer;
            }
            if (data.ToLower().Contains("camera"))
            {
                return BasicDeviceType.AXISCamera;
            }
            if (data.Contains("utm") || data.Contains("firewall"))
            {
                return (dt.ToLower().Contains("securepoint")) ? BasicDeviceType.SecurepointUTM : BasicDeviceType.SophosUTM;
            }
            if (data.Contains("switch"))
            {
                return BasicDeviceType.Switch;
            }
            if (data.Contains("router"))
            {
                return BasicDeviceType.Router;
            }

            return null;
        }
    }
}

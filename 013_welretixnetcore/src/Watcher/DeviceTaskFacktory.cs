/*
 * Checks whether the basic devices listed in GlobalData can be reached, reports this to the
 * service, then reads extended data from devices that have SSH credentials. WatchDevices drives a
 * pass: GetDevices builds one NewPowerReport per device through GetNewPowerReport, which probes
 * the device's link over HTTP and otherwise compares the MAC found for its IP. Retransform then
 * merges each report into the shared BasicDevices list of GlobalData.BasicDeviceWatcher.gateway.
 * The reports go out as heartbeat data, after which each device with an SSH user is queried
 * through a Comunicator and its data uploaded. For DHCP devices GetNewPowerReport first finds the
 * current address by MAC through PowerShell (SearchNeibor, GetNeibor) and rewrites the device's
 * link in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using welreTix.netcore;
using welreTix.netcore.Data;
using welreTix.netcore.Data.Vault;
using Newtonsoft.Json;
using welreTix.netcore.Enum;
using welreTix.netcore.TestOnly.SSHCommunication;
using welreTix.netcore.DeviceInfo.HardwareLibrary;
using System.Net;
using Newtonsoft.Json.Linq;
using Microsoft.Extensions.Logging;
using System.Diagnostics;

namespace welreTix.netcore.Watcher
{
    /// <summary>
    /// Holds no fields; the methods read and write the DeviceToPing passed in and shared objects
    /// reached through GlobalData.
    /// </summary>
    class DeviceTaskFacktory
    {
        internal DeviceTaskFacktory()
        {
        }
        /// <summary>
        /// Returns null when the device answers as online and a message otherwise. The probe runs
        /// first and may rewrite DeviceLink for a DHCP device, so the message names the updated
        /// link.
        /// </summary>
        public string AddDevice(DeviceToPing device)
        {
            var mac = device.MacAddress;
            var link = (string)device.DeviceLink.Clone();
            var report = GetNewPowerReport(device);


            // A report without Data comes from an empty link, a failed MAC lookup or a link
            // without an IP; a link from which GetIPAddress yields no address is reported as not
            // found, any other Data-less report as offline.
            if (report.Data == null)
            {
                if (IpTransformation.GetIPAddress(device.DeviceLink) == null)
                {
                    return $"{device.DeviceLink} not found";
                }
                else
                {
                    return $"{device.DeviceLink} offline";
                }

            }
            else
            {
                // PowerState may be -1 here, which only means unchanged, so in that case IsOnline
                // in the heartbeat data decides between offline and null.
                if (report.PowerState == (int)PowerState.Offline || report.Data.IsOnline == false)
                {
                    return $"{device.DeviceLink} offline";
                }
                else
                {
                    return null;
                }
            }
        }
        /// <summary>
        /// Runs one watch pass, and does nothing when the device list is null or empty. Heartbeats
        /// are sent before any SSH work, and each device's SSH session runs in its own try block so
        /// that one failing device does not stop the rest.
        /// </summary>
        internal async Task WatchDevices()
        {
            var allreports = new List<NewPowerReport>();
            if (GlobalData.BasicDevicesToSearch != null && GlobalData.BasicDevicesToSearch.Count > 0)
            {
                // GetDevices already updates the shared gateway state through Retransform, and may
                // rewrite DHCP device links, before Set is called on the gateway.
                var reports = GetDevices(GlobalData.BasicDevicesToSearch, false);
                GlobalData.BasicDeviceWatcher.gateway.Set();

                if (reports != null && reports.Count > 0)
                {
                    allreports.AddRange(reports);
                }
                if (reports.Count > 0)
                {
                    // The upload receives the reports after Retransform, so a PowerState equal to
                    // the cached one arrives as IsNull.
                    var report = await GlobalData.Connection.SetHeartbeatDataByBasicDevices(reports);
                    if (report == true)
                    {
                        allreports = new List<NewPowerReport>();
                    }
                }
                GlobalData.logger.LogInformation(">>>>>>>Start Communication BasciDevices!<<<<<<<<<<");
                foreach (var dtp in GlobalData.BasicDevicesToSearch)
                {
                    // A new Comunicator is made for each device; StopEventTasks is called on it on
                    // both the normal path and the error path.
                    var _com = new TestOnly.SSHCommunication.Comunicator();
                    try
                    {
                        GlobalData.logger.LogInformation($"BasicDeviceName: {dtp.DeviceName} Link: {dtp.DeviceLink}");
                        // Starts as UserConnectedEx so that the Ok branch below is skipped when no
                        // user, key, username or link is available and Start is never called.
                        CommunicationInfo _result = CommunicationInfo.UserConnectedEx;

                        if (dtp.BasicDeviceUsers != null && dtp.BasicDeviceUsers.Count > 0)
                        {
                            foreach (var u in dtp.BasicDeviceUsers)
                            {
                                GlobalData.logger.LogInformation($"BASICDEVICE USER: {u.Username} {u.Description}");
                            }

                            // Picks the first user whose ProgrammingTypes contain Ssh or else
                            // whose Description contains the name of the Ssh enum value;
                            // Description is read only when the first test fails.
                            var checkBasicDeviceUser = dtp.BasicDeviceUsers.FirstOrDefault(x => ((x.ProgrammingTypes != null && x.ProgrammingTypes.Contains(ArtOfProgrammingType.Ssh)) || x.Description.Contains(ArtOfProgrammingType.Ssh.ToString())));

                            if (checkBasicDeviceUser != null)
                            {
                                // Fetches the stored credential for this device id, this user id
                                // and the Ssh type name.
                                var keyString = await GlobalData.remoteRestClient.GetWithQueryAsync(dtp.DeviceId.ToString(), checkBasicDeviceUser.Id.ToString(), $"{ArtOfProgrammingType.Ssh}");

                                if (keyString != null && !String.IsNullOrWhiteSpace(checkBasicDeviceUser.Username) && !String.IsNullOrWhiteSpace(dtp.DeviceLink))
                                {
                                    // The password arrives Base64 encoded; the decoded bytes are
                                    // decrypted by Utils.DecryptKey with a fixed key string and
                                    // passed to Start.
                                    string _key = Utils.DecryptKey(System.Convert.FromBase64String(keyString.Cred.Password), "AgentDeviceKey");
                                    _result = await _com.Start(checkBasicDeviceUser.Username, dtp.DeviceLink, _key, false);
                                }
                                else
                                {
                                    GlobalData.logger.LogInformation($"BaseRemoteModel == NULL");
                                }
                            }
                            else
                            {
                                GlobalData.logger.LogInformation($"checkBasicDeviceUser == NULL");
                            }
                        }
                        else
                        {
                            GlobalData.logger.LogInformation($"dtp.BasicDeviceUsers == NULL");
                        }
                        GlobalData.logger.LogInformation($"ComInfo _result: {_result.ToString()}");
                        // Only an Ok result from Start leads to reading device data; every other
                        // CommunicationInfo value goes straight to stopping the Comunicator.
                        if (_result == CommunicationInfo.Ok)
                        {

                            // The result is tagged with this device's DeviceId, then converted to
                            // an UpDateBasicDeviceDto and uploaded; a null result is only logged.
                            var _basicInfo = _com.GetInfo(true, true);

                            if (_basicInfo != null)
                            {

                                _basicInfo.DeviceId = dtp.DeviceId;

                                var bd = Data.UpDateBasicDeviceDto.Create(_basicInfo);
                                await GlobalData.Connection.UpdateBasicDeviceData(bd);
                            }
                            else
                            {
                                GlobalData.logger.LogInformation($"_basicInfo == NULL");
                            }
                        }

                        _com.StopEventTasks();
                        _com = null;
                    }
                    catch (Exception ex)
                    {
                        // Any exception from the credential fetch, decryption, Start, GetInfo or
                        // upload lands here; the Comunicator is still stopped, and the loop moves
                        // on to the next device.
                        GlobalData.logger.LogError("Communicator BasicDevice: " + ex);
                        _com.StopEventTasks();
                        _com = null;
                    }


                }
            }


        }


        /// <summary>
        /// Probes each device in input order and merges each report into the gateway state. Returns
        /// null only for an empty input list, otherwise one report per device in the same order.
        /// </summary>
        private List<NewPowerReport> GetDevices(List<DeviceToPing> basicDevicesToSearch, bool toTest = false)
        {

            GlobalData.logger.LogDebug("bst :" + basicDevicesToSearch.Count.ToString());
            List<NewPowerReport> newpowerreports = new List<NewPowerReport>();
            foreach (var item in basicDevicesToSearch)
            {
                var report = GetNewPowerReport(item);
                report = Retransform(report);
                newpowerreports.Add(report);
            }

            if (newpowerreports.Count > 0)
            {
                GlobalData.logger.LogInformation("ip check" + JsonConvert.SerializeObject(newpowerreports));
                return newpowerreports;
            }
            return null;
        }
        /// <summary>
        /// Compares a fresh report with the cached BasicDevicesState of the same DeviceId. If the
        /// power state is unchanged, the report's PowerState becomes IsNull so only a change is
        /// passed on; otherwise the cache takes the new state unless it is IsNull. Example: cache
        /// Offline with report Offline gives an IsNull report and leaves the cache as it is; cache
        /// Offline with report Online sets the cache to Online and keeps Online in the report. The
        /// cached heartbeat data is overwritten with report.Data, even when that is null.
        /// </summary>
        private NewPowerReport Retransform(NewPowerReport report)
        {
            var boolfind = false;
            // Linear search by DeviceId; only the first match is handled before the loop breaks,
            // so duplicates later in the list are left untouched.
            for (int i = 0; i < GlobalData.BasicDeviceWatcher.gateway.BasicDevices.Count; i++)
            {

                if (GlobalData.BasicDeviceWatcher.gateway.BasicDevices[i].DeviceId == report.DeviceId)
                {

                    boolfind = true;
                    if (report.PowerState == GlobalData.BasicDeviceWatcher.gateway.BasicDevices[i].PowerState)
                    {
                        report.PowerState = (int)welreTix.netcore.Enum.PowerState.IsNull;
                    }
                    else
                    {
                        if (report.PowerState != (int)welreTix.netcore.Enum.PowerState.IsNull)
                        {
                            GlobalData.BasicDeviceWatcher.gateway.BasicDevices[i].PowerState = report.PowerState;
                        }

                    }
                    if (GlobalData.BasicDeviceWatcher.gateway.BasicDevices[i].HeadHeartBeatData == null)
                    {
                        GlobalData.BasicDeviceWatcher.gateway.BasicDevices[i].HeadHeartBeatData = report.Data;
                        break;
                    }
                    GlobalData.BasicDeviceWatcher.gateway.BasicDevices[i].HeadHeartBeatData = report.Data;
                    break;
                }


            }
            // An unknown DeviceId is added with the report's state and data as they are, marked
            // non-critical and with Ping set to Pinging; its report is returned unchanged.
            if (!boolfind)
            {
                GlobalData.BasicDeviceWatcher.gateway.BasicDevices.Add(new BasicDevicesState
                {
                    Critical = false,
                    CurrentUser = null,
                    DeviceId = report.DeviceId,
                    Ping = ArtOfProgrammingType.Pinging,
                    PowerState = report.PowerState,
                    HeadHeartBeatData = report.Data,
                });
            }

            return report;
        }

        /// <summary>
        /// Turns the PowerShell neighbor listing for a MAC into one IP address string. Returns null
        /// when the output is empty or too short, or when the chosen token does not parse as an IP
        /// address.
        /// </summary>
        public string GetNeibor(string macAddress)
        {
            var res1 = SearchNeibor(macAddress);

            if (!String.IsNullOrEmpty(res1))
            {
                try
                {
                    // Takes the fourth line and, within it, the seventh piece after splitting on
                    // single spaces; runs of padding spaces count as empty pieces, so "a  b"
                    // splits into a, an empty piece and b. An index beyond a short output throws
                    // and is caught below, giving null.
                    var res2 = res1.Split(Environment.NewLine, StringSplitOptions.None)[3].Split(" ", StringSplitOptions.None)[6];

                    if (res2 != null)
                    {
                        try
                        {
                            // Parse serves only as a check: the original text is returned, and a
                            // parse failure gives null.
                            IPAddress.Parse(res2);
                            return res2;
                        }
                        catch
                        {
                            return null;
                        }
                    }
                    else
                    {
                        return null;
                    }
                }
                catch
                {
                    return null;
                }

            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Runs Get-NetNeighbor filtered by link-layer address in a hidden PowerShell process and
        /// returns its whole standard output as text, or null if the process cannot be started.
        /// </summary>
        public string SearchNeibor(string macAddress)
        {
            // Inside a single-quoted PowerShell string a quote is written as two quotes, so each '
            // in the MAC is doubled; double quotes are removed.
            var processStartInfo = new ProcessStartInfo
            {
                FileName = "powershell.exe",
                Arguments = $"Get-NetNeighbor -LinkLayerAddress '{macAddress?.Replace("'", "''").Replace("\"", string.Empty)}'",
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                CreateNoWindow = true
            };
            using (var process = new Process())
            {
                process.StartInfo = processStartInfo;
                try
                {
                    process.Start();
                }
                catch (Exception ex)
                {
                    // After a failed start no output is read and null is returned.
                    GlobalData.logger.LogError("SearchNeibor: " + ex);
                    process.Close();
                    return null;
                }
                if (process != null)
                {
                    // ReadToEnd blocks until PowerShell closes its output, so this call waits for
                    // the command to finish.
                    var result = process.StandardOutput.ReadToEnd();
                    process.Close();
                    return result;
                }
            }

            return null;
        }
        /// <summary>
        /// Builds one device's report from an HTTP probe of its link; if that fails, it compares
        /// the MAC found for the link's IP with the stored MAC. PowerState is set to Online or
        /// Offline only when this differs from ping.PowerState, and is -1 otherwise, so -1 means
        /// unchanged. IPAddress carries the newly found address of a DHCP device and stays null in
        /// every other case.
        /// </summary>
        internal NewPowerReport GetNewPowerReport(DeviceToPing ping)
        {
            string newLink = null;
            var ip = IpTransformation.GetIPAddress(ping.DeviceLink);

            // For a DHCP device with a known MAC and a link containing an IP, the current address
            // is looked up by MAC and replaces the old IP text in ping.DeviceLink. This changes
            // the caller's object, so later passes start from the new link.
            if (ping.IsDhcp == true && ping.MacAddress != null)
            {
                if (ip != null)
                {
                    newLink = GetNeibor(ping.MacAddress);
                    if (newLink != null)
                    {
                        ping.DeviceLink = ping.DeviceLink.Replace(ip.ToString(), newLink);
                    }
                }
            }

            // An empty link ends the check with PowerState -1 and no Data.
            if (String.IsNullOrEmpty(ping.DeviceLink))
            {
                return new NewPowerReport { DeviceId = ping.DeviceId, PowerState = -1 };
            }
            var code = IpTransformation.GetCode(ping.DeviceLink);
            GlobalData.logger.LogInformation($"ip get {code}");
            // Any 2xx status counts as online with every remote flag true; here the heartbeat
            // rhythm comes from PingedDevicesTimeStamp, while the MAC path below uses
            // MonitoringSettings.HeartBeat.
            if (code >= HttpStatusCode.OK && code <= (HttpStatusCode)299)
            {

                return new NewPowerReport
                {
                    DeviceId = ping.DeviceId,
                    IPAddress = newLink,
                    PowerState = ping.PowerState != (int)PowerState.Online ? (int)PowerState.Online : -1,
                    Data = new HeadHeartBeatData
                    {
                        AreRemoteServicesActive = true,
                        IsRemoteActive = true,
                        IsRemoteAvailable = true,
                        DeviceGuid = ping.DeviceId,
                        HeartBeatRhythm = GlobalData.PingedDevicesTimeStamp,
                        HeartBeat = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                        IsOnline = true,
                    }
                };
            }

            // A status above 399, meaning 4xx or 5xx, marks remote services as inactive on the MAC
            // path. For example, 404 with a matching MAC gives an online report with
            // AreRemoteServicesActive false, while 302 keeps it true.
            var boolserviceactive = code > (HttpStatusCode)399 ? true : false;

            if (ip != null)
            {

                GlobalData.logger.LogInformation($"t1");

                var macA = IpTransformation.GetMacAddressFromIp(ip);

                // When no MAC is found for the IP, the result is an offline report without Data,
                // which AddDevice then reports as offline.
                if (macA == null)
                {
                    return new NewPowerReport
                    {
                        DeviceId = ping.DeviceId,
                        PowerState = ping.PowerState != (int)PowerState.Offline ? (int)PowerState.Offline : -1,
                    };
                }
                if (macA != "")
                {
                    // The device is online when the stored MAC equals the one found or when no MAC
                    // is stored; && binds before ||.
                    if (!String.IsNullOrEmpty(ping.MacAddress) && ping.MacAddress == macA || String.IsNullOrEmpty(ping.MacAddress))
                    {

                        GlobalData.logger.LogInformation($"t2");

                        return new NewPowerReport
                        {
                            DeviceId = ping.DeviceId,
                            IPAddress = newLink,
                            PowerState = ping.PowerState != (int)PowerState.Online ? (int)PowerState.Online : -1,
                            Data = new HeadHeartBeatData
                            {
                                AreRemoteServicesActive = !boolserviceactive,
                                IsRemoteActive = true,
                                IsRemoteAvailable = true,
                                DeviceGuid = ping.DeviceId,
                                HeartBeatRhythm = GlobalData.MonitoringSettings.HeartBeat.Value,
                                HeartBeat = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                                IsOnline = true,
                            }
                        };
                    }
                }
                GlobalData.logger.LogInformation($"t3");
                // Reached for an empty MAC string or for a MAC that differs from the stored one:
                // the report is offline, with every flag false but heartbeat data still attached.
                return new NewPowerReport
                {
                    DeviceId = ping.DeviceId,
                    IPAddress = newLink,
                    PowerState = ping.PowerState != (int)PowerState.Offline ? (int)PowerState.Offline : -1,
                    Data = new HeadHeartBeatData
                    {
                        AreRemoteServicesActive = false,
                        IsRemoteActive = false,
                        IsRemoteAvailable = false,
                        DeviceGuid = ping.DeviceId,
                        HeartBeatRhythm = GlobalData.MonitoringSettings.HeartBeat.Value,
                        HeartBeat = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                        IsOnline = false,
                    }
                };
            }
            else
            {
                // A link with no IP and no 2xx answer gives an offline report with no Data.
                return new NewPowerReport
                {
                    DeviceId = ping.DeviceId,
                    PowerState = ping.PowerState != (int)PowerState.Offline ? (int)PowerState.Offline : -1,
                };
            }
        }

        private void AddDevice(TestOnly.SSHCommunication.SecurePointUTMModels.BasicInfo basic)
        {
        }
    }
}

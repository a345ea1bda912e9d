using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security;
using System.Text.Json;
using System.Security.Principal;
using System.Threading.Tasks;
using Intel.Manageability;
using System.Threading;
using Intel.Manageability.Exceptions;
using Intel.Manageability.BootControl;
using System.IO;
using System.Diagnostics;
using System.Text.RegularExpressions;
using HLAPI.Wireless;
using Intel.Manageability.KVM;
using System.Threading;
using HLAPI.RemotePlatformErase;
using System.Runtime;
using Intel.Manageability.Redirection;
using HLAPI;
using System.Net;
using static HLAPI.GeneralInfo;

namespace welreTix.amtnew
{
    public class HLApiController
    {
        private readonly CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();
        private IAMTInstance _amtClient;
        private AmtCommunicationClass _hlpi;
        public event EventHandler Stoped;
        public bool isReady { get; set; } = false;

        public HLApiController()
        {
        }

        /// <summary>
        /// Connects at once, as 015's Program does: first with 802.1X and the provisioning check,
        /// then once more without them.
        /// </summary>
        public HLApiController(string host, string userName, string password)
        {
            if (!HLApiControllerInit(host, userName, password, true))
            {
                HLApiControllerInit(host, userName, password, false);
            }
        }

        /// <summary>
        /// Connects to the management chip. With flag true, 802.1X and the provisioning-status
        /// check are enabled, and a failure returns false. With flag false, a failure appends
        /// "false" to the result file and rethrows.
        /// </summary>
        public bool HLApiControllerInit(string host, string userName, string password, bool flag)
        {
            string appdataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "ServiceSecurity", "amtResult.txt");
            SecureString secure = new SecureString();
            foreach (char c in password)
            {
                secure.AppendChar(c);
            }

            try
            {
                if (flag)
                {
                    ConnectionInfoEX connectioninfo = new ConnectionInfoEX(hostNameOrIpAddress: host, userName: userName, password: secure, enable802_1x: true, certificateIssuer: string.Empty, default(ConnectionInfoEX.AuthMethod), socksProxy: null, socksProxy2: null, forwarder: null, checkAmtProvStatus: true);
                    _amtClient = AMTInstanceFactory.CreateEX(connectioninfo);
                    isReady = true;
                }
                else
                {
                    ConnectionInfoEX connectioninfo = new ConnectionInfoEX(hostNameOrIpAddress: host, userName: userName, password: secure, enable802_1x: false, certificateIssuer: string.Empty, default(ConnectionInfoEX.AuthMethod), socksProxy: null, socksProxy2: null, forwarder: null, checkAmtProvStatus: false);
                    _amtClient = AMTInstanceFactory.CreateEX(connectioninfo);
                    isReady = true;
                }

                _hlpi = new AmtCommunicationClass();
                _hlpi.Restart += _Restart;
                _hlpi.Stop += Stop;
                // The communication loop is started fire-and-forget. Its Restart and Stop events
                // drive _Restart and Stop, and exceptions inside it are not observed here.
                _ = System.Threading.Tasks.Task.Factory.StartNew(async () =>
                {
                    await _hlpi.Start();
                });

                return true;
            }
            catch (Exception e)
            {

                if (!flag)
                {
                    File.AppendAllText(appdataPath, "false");
                    throw e;
                }
                return false;
            }
        }

        /// <summary>
        /// Undoes the BIOS lock and erase enablement before the process exits with code 0.
        /// </summary>
        private async Task Stop()
        {
            Unconfigure();
            Environment.Exit(0);
        }
        /// <summary>
        /// Code 0 restarts plain storage redirection and code 1 the reboot variant. Both first
        /// close the current session with a reset and unconfigure. Code 2 only closes with a reset.
        /// Any other code is ignored.
        /// </summary>
        private async Task _Restart(int arg1, string arg2)
        {
            switch (arg1)
            {
                case 0: //restart
                    Close(true);
                    Unconfigure();
                    await StartStorageRedirection(arg2);
                    break;
                case 1: //restart
                    Close(true);
                    Unconfigure();
                    await StartStorageRedirectionReboot(arg2);
                    break;
                case 2:
                    Close(true);
                    break;
            }
        }

        public string CreateRedirection()
        {
            try
            {
                _amtClient.RedirectionIDER.SetInterfaceState(true);
                _amtClient.RedirectionIDER.OnUserConsentRequired += RedirectionIDER_OnUserConsentRequired;
                return null;
            }
            catch (System.Exception e)
            {
                return e.Message;
            }
        }

        public string StartIder(string path)
        {
            try
            {
                _amtClient.RedirectionIDER.StartIDERCD(path, RedirectState.IDER_SET_IMMEDIATELY);
                return null;
            }
            catch (System.Exception e)
            {
                return e.Message;
            }
        }
        /// <summary>
        /// Returns -1 when statistics cannot be read or are null. Otherwise it returns the bytes
        /// sent.
        /// </summary>
        public double GetStatistics()
        {
            Intel.Manageability.Redirection.IDERStatistics statistics = null;
            try
            {
                statistics = _amtClient.RedirectionIDER.GetStatistics();
            }
            catch
            {
                return -1;
            }
            if (statistics == null)
            {
                return -1;
            }
            return statistics.DataSent;
        }

        /// <summary>
        /// Boots from the IDE-R CD when supported. SOL and verbose output are added only when the
        /// capabilities report them, with -1 as verbosity otherwise.
        /// </summary>
        public string SetBoot()
        {
            string returnvalue;
            var capabilities = _amtClient.BootControl?.BootCapabilities;
            if (capabilities != null)
            {
                var bootSource = capabilities.IDER ? new BootSource(BootSourceEnum.IDERCDorDVD) : new BootSource(default(BootSourceEnum));
                BootOptionsFlags bootOptions = 0;
                if (capabilities.SOL)
                {
                    bootOptions |= BootOptionsFlags.UseSOLRedirection;
                }

                var verbTimeout = (FirmwareVerbosityEnum)(-1);
                if (capabilities.FirmwareVerbosityVerbose)
                {
                    verbTimeout = FirmwareVerbosityEnum.FirmwareVerbosityVerbose;
                }

                try
                {
                    _amtClient.BootControl.SetNextBoot(bootSource, bootOptions, verbTimeout);
                    returnvalue = null;
                }
                catch (Exception ex)
                {
                    returnvalue = ex.Message;
                }
            }
            else
            {
                return "capatibilities not found";
            }

            return returnvalue;
        }

        public void Reboot()
        {
            _amtClient.Power.Reset();
        }

        /// <summary>
        /// If stopping or disposing the IDE-R session fails, the method returns at once and no
        /// reset is performed. Failure to clear boot options is ignored so that the reset still
        /// runs.
        /// </summary>
        public string Close(bool isResetRequired)
        {
            try
            {
                _amtClient.RedirectionIDER.StopIDER();
            }
            catch (Exception ex)
            {
                return ex.Message;
            }

            try
            {
                _amtClient.RedirectionIDER.Dispose();
            }
            catch (Exception ex)
            {
                return ex.Message;
            }

            if (isResetRequired)
            {
                try
                {
                    _amtClient.BootControl.ClearBootOptions();
                }
                catch { }
                try
                {
                    _amtClient.Power.Reset();
                    return null;
                }
                catch (Exception ex)
                {
                    return ex.Message;
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// User consent for redirection is reported only by raising Stoped with null sender and
        /// arguments.
        /// </summary>
        private void RedirectionIDER_OnUserConsentRequired(object sender, EventArgs e)
        {
            Stoped?.Invoke(null, null);
        }

        public string UpdateAdminAccount(string newAdminUser, string newAdminPassword)
        {
            string returnValue;
            try
            {
                // The secure copy of the password exists only for the duration of the UpdateAdmin
                // call and is disposed afterwards.
                using (SecureString newPassword = new SecureString())
                {
                    foreach (char c in newAdminPassword)
                    {
                        newPassword.AppendChar(c);
                    }
                    _amtClient.Config.ACL.UpdateAdmin(newAdminUser, newPassword);
                }
                return "SUCCESS";
            }
            catch (Exception ex)
            {
                returnValue = $"ERROR: {ex}";
            }
            return returnValue;
        }



        public string SetKvmDefaultPort()
        {
            try
            {
                var firmwareVersion = _amtClient.GeneralInfo.GetFWVersion();
                if (firmwareVersion != null)
                {
                    // Firmware before major version 13 uses the older KVM setup, with the opt-in
                    // service policy disabled.
                    if (firmwareVersion.Major < 13)
                    {
                        _amtClient.KVMSetup.SetInterfaceState(true);
                        _amtClient.KVMSetup.SetPortsState(KVMPortsState.KVMEnabled_OptInServicePolicyDisabled);
                        Console.WriteLine("Setted Old KVM Setup!" + firmwareVersion);
                    }
                    else
                    {
                        _amtClient.KVMSetup.SetInterfaceState(true);
                        try
                        {
                            // The opt-in policy is changed only outside enterprise provisioning
                            // mode. The finally block applies the port state and the network check
                            // even if this throws. The exception then still reaches the outer
                            // catch and yields ERROR.
                            if (_amtClient.GeneralInfo.GetProvisionMode() != ProvisioningMode.EnterpriseProvisioningMode)
                            {
                                _amtClient.KVMSetup.SetOptInPolicy(false);
                            }
                        }
                        finally
                        {
                            _amtClient.KVMSetup.SetPortsState(KVMPortsState.KVMEnabled_OptInServicePolicyEnabled);
                            if (OperatingSystem.IsLinux())
                            {
                                CheckSettingsLinux();
                            }
                            else
                            {
                                CheckSettings();
                            }
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                System.Console.WriteLine(e.Message);
                return "ERROR: " + e.Message;
            }

            return "SUCCESS";
        }

        /// <summary>
        /// Used for Linux hosts: settings are pushed only when no connection uses the "auto" method
        /// and gateway, DNS, address and mask were all found.
        /// </summary>
        private void CheckSettingsLinux()
        {
            if (CheckIPType())
            {
                string gateway = GetGateway();
                string dns = GetDNSServers();
                string[] subnet = ParseIPAndMask(GetIPAddressAndMask());


                if (!string.IsNullOrEmpty(gateway) && !string.IsNullOrEmpty(dns) && subnet != null && !string.IsNullOrEmpty(subnet[0]) && !string.IsNullOrEmpty(subnet[1]))
                {
                    SetSubnet(subnet[1], subnet[0], gateway, dns);
                }
            }
        }
        public static string GetIPAddressAndMask()
        {
            ProcessStartInfo psi = new ProcessStartInfo();
            psi.FileName = "bash";
            psi.Arguments = "-c \"ip -4 addr show\"";
            psi.RedirectStandardOutput = true;
            psi.UseShellExecute = false;
            psi.CreateNoWindow = true;

            using (Process process = Process.Start(psi))
            {
                using (StreamReader reader = process.StandardOutput)
                {
                    return reader.ReadToEnd();
                }
            }
        }
        /// <summary>
        /// Returns the first IPv4 address and mask found under an interface whose name contains
        /// "eth0", or null if there is none. The interface name comes from the most recent header
        /// line of the ip output.
        /// </summary>
        private static string[] ParseIPAndMask(string output)
        {
            string interfacePattern = @"\d+: (\S+):";
            string ipPattern = @"inet (\d+\.\d+\.\d+\.\d+)/(\d+)";
            string currentInterface = null;

            foreach (var line in output.Split('\n'))
            {
                var interfaceMatch = Regex.Match(line, interfacePattern);
                if (interfaceMatch.Success)
                {
                    currentInterface = interfaceMatch.Groups[1].Value;
                }

                var ipMatch = Regex.Match(line, ipPattern);
                if (ipMatch.Success && currentInterface != null && currentInterface.Contains("eth0"))
                {
                    string ipAddress = ipMatch.Groups[1].Value;
                    string subnetMask = ConvertCIDRToSubnet(int.Parse(ipMatch.Groups[2].Value));
                    return [ipAddress, subnetMask];
                }
            }
            return null;
        }
        /// <summary>
        /// For example, cidr 24 gives 0xFFFFFF00, which is 255.255.255.0.
        /// </summary>
        private static string ConvertCIDRToSubnet(int cidr)
        {
            uint mask = uint.MaxValue << (32 - cidr);
            return $"{(mask >> 24) & 0xFF}.{(mask >> 16) & 0xFF}.{(mask >> 8) & 0xFF}.{mask & 0xFF}";
        }
        public static string GetDNSServers()
        {
            ProcessStartInfo psi = new ProcessStartInfo();
            psi.FileName = "bash";
            psi.Arguments = "-c \"systemd-resolve --status | grep 'DNS Servers' | awk '{print $3}' | head -n 1\"";
            psi.RedirectStandardOutput = true;
            psi.UseShellExecute = false;
            psi.CreateNoWindow = true;

            using (Process process = Process.Start(psi))
            {
                using (StreamReader reader = process.StandardOutput)
                {
                    return reader.ReadToEnd().Trim();
                }
            }
        }

        private string GetGateway()
        {
            // Holen des Standard-Gateways
            ProcessStartInfo psi = new ProcessStartInfo();
            psi.FileName = "bash";
            psi.Arguments = "-c \"ip route show default\"";
            psi.RedirectStandardOutput = true;
            psi.UseShellExecute = false;
            psi.CreateNoWindow = true;

            using (Process process = Process.Start(psi))
            {
                using (StreamReader reader = process.StandardOutput)
                {
                    string output = reader.ReadToEnd();
                    if (!string.IsNullOrEmpty(output))
                    {
                        string[] parts = output.Split(' ');
                        if (parts.Length > 2)
                        {
                            return parts[2].Trim(); // Gateway
                        }
                    }
                    return null;
                }
            }
        }

        /// <summary>
        /// True only when no connection's ipv4.method output contains "auto", which is treated as a
        /// static setup.
        /// </summary>
        private bool CheckIPType()
        {
            var process = new ProcessStartInfo
            {
                FileName = "bash",
                Arguments = "-c \"nmcli -t -f ipv4.method connection show\"",
                RedirectStandardOutput = true,
                UseShellExecute = false,
                CreateNoWindow = true
            };
            using (Process p = Process.Start(process))
            {
                return !p.StandardOutput.ReadToEnd().Trim().Contains("auto");
            }
        }
        /// <summary>
        /// Copies the host's statically configured address to the chip. The first Ethernet adapter
        /// with a gateway and an address known to DNS is used. IPv4 is taken when DHCP is off or
        /// the prefix is manual. Otherwise a manual IPv6 address is used. The method returns after
        /// the first SetSubnet.
        /// </summary>
        private void CheckSettings()
        {

            System.Net.IPAddress[] hostEntry = System.Net.Dns.GetHostEntry(System.Net.Dns.GetHostName()).AddressList.Where(y => y.AddressFamily == AddressFamily.InterNetwork || y.AddressFamily == AddressFamily.InterNetworkV6).ToArray();
            string appdataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "ServiceSecurity", "amtResult.txt");

            // When name resolution yields no IPv4 or IPv6 address, only a marker is written and
            // nothing is changed.
            if (hostEntry.Length > 0)
            {
                foreach (NetworkInterface networkInterface in NetworkInterface.GetAllNetworkInterfaces().Where(y => y.NetworkInterfaceType == NetworkInterfaceType.Ethernet))
                {
                    IPInterfaceProperties ipproperty = null;
                    try
                    {
                        ipproperty = networkInterface.GetIPProperties();
                    }
                    catch
                    {
                        continue;
                    }
                    if (ipproperty.UnicastAddresses.Count > 0)
                    {
                        UnicastIPAddressInformation[] adapterAddresses = ipproperty.UnicastAddresses.Where(y => hostEntry.Contains(y.Address)).ToArray();

                        if (adapterAddresses.Length > 0)
                        {
                            if (ipproperty.GatewayAddresses != null && ipproperty.GatewayAddresses.Count > 0)
                            {
                                File.AppendAllLines(appdataPath, new string[] { "1sprops1" });
                                UnicastIPAddressInformation unicastIPAddressInformation = adapterAddresses.FirstOrDefault(y => y.Address.AddressFamily == AddressFamily.InterNetwork);

                                if (unicastIPAddressInformation != null)
                                {
                                    File.AppendAllLines(appdataPath, new string[] { "1manual1" });
                                    IPv4InterfaceProperties ip4property = ipproperty.GetIPv4Properties();
                                    if (ip4property == null)
                                    {
                                        continue;
                                    }

                                    File.AppendAllLines(appdataPath, new string[] { "1props1" });
                                    // A DHCP-assigned IPv4 address is skipped, so dynamic settings
                                    // are never pushed as static ones.
                                    if (ip4property.IsDhcpEnabled && unicastIPAddressInformation.PrefixOrigin != PrefixOrigin.Manual)
                                    {
                                        continue;
                                    }
                                    File.AppendAllLines(appdataPath, new string[] { "manual" });
                                    SetSubnet(unicastIPAddressInformation.IPv4Mask.ToString(), unicastIPAddressInformation.Address.ToString(), ipproperty.GatewayAddresses.FirstOrDefault().Address.ToString(), ipproperty.DnsAddresses.FirstOrDefault().ToString());
                                    return;
                                }
                                unicastIPAddressInformation = adapterAddresses.FirstOrDefault(y => y.Address.AddressFamily == AddressFamily.InterNetworkV6);
                                if (unicastIPAddressInformation.Address.AddressFamily == AddressFamily.InterNetworkV6)
                                {
                                    try
                                    {
                                        IPv6InterfaceProperties ipv6props = ipproperty.GetIPv6Properties();
                                        if (ipv6props != null)
                                        {
                                            PrefixOrigin test = unicastIPAddressInformation.PrefixOrigin;
                                            if (unicastIPAddressInformation.PrefixOrigin == PrefixOrigin.Manual)
                                            {
                                                SetSubnet(ConvertPrefixLengthToIPv6Mask(unicastIPAddressInformation.PrefixLength), unicastIPAddressInformation.Address.ToString(), ipproperty.GatewayAddresses.FirstOrDefault().Address.ToString(), ipproperty.DnsAddresses.FirstOrDefault().ToString());
                                                return;
                                            }
                                        }
                                    }
                                    catch { }
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                File.AppendAllLines(appdataPath, new string[] { "1ses1" });
            }
        }

        /// <summary>
        /// Sets the first prefixLength bits, most significant bit first. For example, 64 gives
        /// ffff:ffff:ffff:ffff:: and 12 gives fff0::.
        /// </summary>
        private string ConvertPrefixLengthToIPv6Mask(int prefixLength)
        {
            byte[] maskBytes = new byte[16];
            for (int i = 0; i < prefixLength; i++)
            {
                maskBytes[i / 8] |= (byte)(1 << (7 - (i % 8)));
            }
            return new IPAddress(maskBytes).ToString();
        }

        /// <summary>
        /// The values are appended to the result file before they are applied to the chip as static
        /// IPv4 settings.
        /// </summary>
        private void SetSubnet(string mask, string ipaddress, string gateway, string gatewaydns)
        {
            File.AppendAllLines(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "ServiceSecurity", "amtResult.txt"), new string[] { $"{mask} {ipaddress} {gateway} {gatewaydns}" });

            var settings = new Intel.Manageability.NetworkAdmin.IPv4Settings
            {
                SubnetMask = mask,
                IPAddress = ipaddress,
                DefaultGateway = gateway,
                PrimaryDNS = gatewaydns
            };

            _amtClient.Config.NetworkAdmin.SetIPv4Mode(settings);
        }
        public string SetNetworkSettings()
        {
            return "SUCCESS";
        }

        public string SetKvmDefaultPortOld()
        {
            try
            {
                _amtClient.KVMSetup.SetInterfaceState(true);

                SecureString newPassword = new SecureString();
                string password = "<RFB_PASSWORD>";
                foreach (char c in password)
                {
                    newPassword.AppendChar(c);
                }
                _amtClient.KVMSetup.SetRFBPassword(newPassword);
                _amtClient.KVMSetup.SetPortsState(KVMPortsState.KVMEnabled_OptInServicePolicyDisabled);
            }
            catch (Exception e)
            {
                return "ERROR: " + e.Message;
            }

            return "SUCCESS";
        }

        [Obsolete]
        public string SetAlarmClock(DateTime clockDatetime, int intervall)
        {
            try
            {
                // A time already passed today is moved to the next day. The result is then pushed
                // to the next whole minute: 10:15:20 gets 40 s added and becomes 10:16:00, and
                // 10:15:00 gets 60 s added.
                var alarmDateTime = DateTime.Now > clockDatetime ? clockDatetime.AddDays(1) : clockDatetime;
                alarmDateTime = alarmDateTime.AddSeconds(60 - alarmDateTime.Second);
                var alarm = new Intel.Manageability.AlarmClock.AlarmInterval(intervall, 0, 0);
                _amtClient.AlarmClock.SetRecurringAlarm(alarmDateTime, alarm);
            }
            catch (Exception e)
            {
                return "ERROR: " + e.Message;
            }

            return "SUCCESS";
        }

        public string DeleteAllAlarmClocks()
        {
            try
            {
                _amtClient.AlarmClock.DeleteAllAlarms();
            }
            catch (Exception e)
            {
                return "ERROR: " + e.Message;
            }

            return "SUCCESS";
        }

        public string ChangeSystemPowerState(PowerState powerState)
        {
            try
            {
                switch (powerState)
                {
                    case PowerState.On:
                        _amtClient.Power.Powerup();
                        break;
                    case PowerState.LightSleep:
                        {
                            _amtClient.Power.Sleep();
                            break;
                        }
                    case PowerState.DeepSleep:
                        {
                            _amtClient.Power.Sleep();
                            break;
                        }
                    case PowerState.SoftPowerCycle:
                        {
                            _amtClient.Power.PowerCycle();
                            break;
                        }
                    case PowerState.HardPowerCycle:
                        {
                            _amtClient.Power.PowerCycle();
                            break;
                        }
                    case PowerState.HardOff:
                        {
                            _amtClient.Power.PowerDown();
                            break;
                        }
                    case PowerState.Hibernate:
                        {
                            _amtClient.Power.Hibernate();
                            break;
                        }
                    case PowerState.SoftOff:
                        {
                            _amtClient.Power.PowerDown();
                            break;
                        }
                    case PowerState.GracefulOff:
                        {
                            _amtClient.Power.GracefulShutDown();
                            break;
                        }
                    case PowerState.GracefulReset:
                        {
                            _amtClient.Power.GracefulReset();
                            break;
                        }
                }
            }
            catch (Exception e)
            {
                return "ERROR: " + e.Message;
            }

            return "SUCCESS";
        }

        public string ConfigBootSource(BootSource bootSource)
        {
            BootOptionsFlags options;
            BootSource bootSource1;
            FirmwareVerbosityEnum verbosity;
            try
            {
                var capabilities = _amtClient.BootControl.BootCapabilities;
                try
                {
                    _amtClient.BootControl.GetCurrentSettings(out bootSource1, out options, out verbosity);
                }
                catch (ManageabilityException)
                {
                    // we contine even if the GetCurrentBoot information could not be retrieved
                    // i.e. if the boot feature has never been configured
                }

                // The power cycle makes the new boot source take effect at once.
                _amtClient.BootControl.SetNextBoot(bootSource);
                _amtClient.Power.PowerCycle();
                try
                {
                    _amtClient.BootControl.GetCurrentSettings(out bootSource1, out options, out verbosity);
                }
                catch (ManageabilityException)
                {
                    // we contine even if the GetCurrentBoot information could not be retrieved
                    // i.e. if the boot feature has never been configured
                }
            }
            catch
            {
                return "ERROR";
            }
            return "SUCCESS";
        }

        public string SetWifiProfile(string profileName, string profileSSID, string profilePassword)
        {
            try
            {
                // The profile is created as primary and user profile synchronization is enabled
                // after it is stored.
                var adminProfile = new AdminProfile(profileName, AdminEncryptionMethod.TKIP, AdminAuthenticationMethod.WPA2PSK, profilePassword, profileSSID);
                adminProfile.IsPrimary = true;
                _amtClient.Config.Wireless.CreateOrUpdateProfile(adminProfile);
                _amtClient.Config.Wireless.SetUserProfileSync(ProfileSynchronization.Enable);
            }
            catch (Exception e)
            {
                return "ERROR " + e;
            }

            return "SUCCESS";
        }

        public string DeleteWifiProfile(string profileName)
        {
            try
            {
                _amtClient.Config.Wireless.DeleteAdminProfile(profileName);
            }
            catch (Exception e)
            {
                return "ERROR " + e;
            }

            return "SUCCESS";
        }

        public async Task<string> StartStorageRedirectionReboot(string filePath)
        {
            try
            {
                Logger.LogInfo($"_amtClient.BootControl.ClearBootOptions() at START.");
                _amtClient.BootControl.ClearBootOptions();
                // The IDE-R log is started before the session so that it records the whole
                // transfer.
                using PETSocketLog log = new PETSocketLog(_amtClient);
                await log.StartIderLog(false);

                Logger.LogInfo($"_amtClient.RedirectionIDER.SetInterfaceState(true)");
                _amtClient.RedirectionIDER.SetInterfaceState(true);
                IDERTimeouts timeouts = new IDERTimeouts();

                Logger.LogInfo($"_amtClient.RedirectionIDER.StartIDERCD(filePath, _timeouts, RedirectState.IDER_SET_IMMEDIATELY)");
                _amtClient.RedirectionIDER.StartIDERCD(filePath, timeouts, RedirectState.IDER_SET_IMMEDIATELY);
                IDERState state = _amtClient.RedirectionIDER.CurrentSessionState;
                Logger.LogInfo("IDERState: " + state.ToString());
                // Busy-polls without delay until DataSent reads the same value twice in a row and
                // that value is at least 100. Only then are the boot source and reset applied.
                uint firstLoopDataSend = 0;
                IDERStatistics statistics = null;
                while (true)
                {
                    statistics = _amtClient.RedirectionIDER.GetStatistics();
                    if (firstLoopDataSend == statistics.DataSent && firstLoopDataSend >= 100)
                    {
                        break;
                    }
                    else
                    {
                        firstLoopDataSend = statistics.DataSent;
                    }
                    Logger.LogInfo("First Loop dataSend: " + firstLoopDataSend);
                }
                // Boots from the IDE-R CD when the platform supports it, otherwise from the enum's
                // default source. SOL redirection and verbose firmware output are added only when
                // the capabilities report them.
                var bootCapabilites = _amtClient.BootControl.BootCapabilities;
                var bootSource = bootCapabilites.IDER ? new BootSource(BootSourceEnum.IDERCDorDVD) : new BootSource(default(BootSourceEnum));
                var bootOptions = BootOptionsFlags.None;
                // From here on the loop polls every 10 seconds. A failed poll is logged and the
                // loop goes round again, so only a non-active session or a slow transfer ends it.
                if (bootCapabilites.SOL)
                {
                    bootOptions |= BootOptionsFlags.UseSOLRedirection;
                }
                // -1 is passed as the verbosity when verbose mode is not reported as supported.
                // SetBoot uses the same convention.
                var verbosity = (FirmwareVerbosityEnum)(-1);
                if (bootCapabilites.FirmwareVerbosityVerbose)
                {
                    verbosity = FirmwareVerbosityEnum.FirmwareVerbosityVerbose;
                }
                try
                {
                    _amtClient.BootControl.SetNextBoot(bootSource, bootOptions, verbosity);

                }
                catch (ManageabilityException e1)
                {
                    Logger.LogError("SetNextBoot EX: " + e1.Message);
                }

                Logger.LogInfo($"System Restart!");
                // The reset happens after SetNextBoot, so the platform comes up from the mounted
                // image. A failed SetNextBoot is only logged, and the reset still runs.
                _amtClient.Power.Reset();

                int clearBootOptionsCounter = 0;
                int breakLoopCounter = 0;
                uint lastDataSend = 0;
                while (true)
                {
                    try
                    {
                        await Task.Delay(10 * 1000);
                        statistics = _amtClient.RedirectionIDER.GetStatistics();
                        Logger.LogInfo($"{_amtClient.RedirectionIDER.CurrentSessionState}");
                        Logger.LogInfo($"DataTransfer: {statistics.DataTransfer}\nDataSent: {statistics.DataSent}\nDataReceived: {statistics.DataReceived}\n" +
                            $"PacketsReceived: {statistics.PacketsReceived}\nPacketsSent: {statistics.PacketsSent}\nErrorState: {statistics.ErrorState}\n" +
                            $"NumReopen: {statistics.NumReopen}\nNumReset: {statistics.NumReset}\nNumError: {statistics.NumError}");

                        if (_amtClient.RedirectionIDER.CurrentSessionState == IDERState.IDER_SESSION_ACTIVE)
                        {
                            // After six consecutive active polls (about 60 seconds at 10 s each),
                            // boot options are cleared and the next boot is set to the hard drive.
                            // The next reset then leaves the image, even though the IDE-R session
                            // is still serving data.
                            if (clearBootOptionsCounter <= 6)
                            {
                                Logger.LogInfo($"clearBootOptionsCounter: " + clearBootOptionsCounter);
                                if (++clearBootOptionsCounter == 6)
                                {
                                    Logger.LogInfo($"clearBootOptionsCounter: == 6");
                                    _amtClient.BootControl.ClearBootOptions();
                                    try
                                    {
                                        var source = new BootSource(BootSourceEnum.Harddrive, 0);
                                        BootOptionsFlags flags = BootOptionsFlags.None;
                                        FirmwareVerbosityEnum verb = default(FirmwareVerbosityEnum);
                                        _amtClient.BootControl.SetNextBoot(source, flags, verb);
                                        Logger.LogInfo($"SetNextBoot HDB");
                                    }
                                    catch (ManageabilityException e1)
                                    {
                                        Logger.LogError("SetNextBoot HDB EX: " + e1.Message);
                                    }
                                    continue;
                                }
                                else
                                {
                                    continue;
                                }
                            }
                            // DataSent is cumulative, so the difference from the last poll is the
                            // traffic of one 10-second window. For example, 5,300,000 - 5,250,000
                            // = 50,000 is below 100,000, which ends the loop.
                            uint curDataSend = statistics.DataSent;
                            uint dataDiv = curDataSend - lastDataSend;
                            Logger.LogInfo($"dataDiv: " + dataDiv);

                            if (dataDiv < 100000)
                            {
                                break;
                            }
                            else if (dataDiv == 0)
                            {
                                if (++breakLoopCounter == 6)
                                {
                                    Logger.LogInfo($"break loop!");
                                    break;
                                }
                            }
                            else
                            {
                                breakLoopCounter = 0;
                            }
                            lastDataSend = curDataSend;
                            continue;
                        }
                        else
                        {
                            break;
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.LogWarning($"{e}");
                    }
                }
                // Reached only through a break: either the session is no longer active, or the
                // transfer rate dropped below the threshold.
                Logger.LogInfo($"StopIDER()");
                _amtClient.RedirectionIDER.StopIDER();
                _amtClient.RedirectionIDER.Dispose();

                Logger.LogInfo($"ClearBootOptions() END!");
            }
            catch (Exception e)
            {
                Logger.LogWarning($"EX: " + e);
                return "ERROR";
            }

            return "SUCCESS";
        }
        public async Task StartGetRedirectionData()
        {
            PETSocketLog log = new PETSocketLog(_amtClient);
            await log.StartIderLog(true);
            _amtClient.BootControl.Unbsiscribe();
            _amtClient.BootControl.ClearBootOptions();
        }

        /// <summary>
        /// Polls every 5 seconds while the session is active, and stops and disposes the session
        /// once it is not. Exceptions inside the loop are swallowed and the poll repeats.
        /// </summary>
        public async Task<string> StartStorageRedirection(string filePath)
        {
            try
            {
                _amtClient.KVMSetup.SetInterfaceState(true);
                _amtClient.KVMSetup.SetPortsState(KVMPortsState.KVMEnabled_OptInServicePolicyDisabled);
                _amtClient.RedirectionIDER.SetInterfaceState(true);
                _amtClient.RedirectionIDER.StartIDERCD(filePath, RedirectState.IDER_SET_IMMEDIATELY);

                while (true)
                {
                    try
                    {

                        if (_amtClient.RedirectionIDER.CurrentSessionState == IDERState.IDER_SESSION_ACTIVE)
                        {
                            IDERStatistics statistics = _amtClient.RedirectionIDER.GetStatistics();
                        }
                        else
                        {
                            break;
                        }
                        await Task.Delay(5 * 1000);


                    }
                    catch { }
                }
                _amtClient.RedirectionIDER.StopIDER();
                _amtClient.RedirectionIDER.Dispose();
            }
            catch
            {
                return "ERROR";
            }

            return "SUCCESS";
        }

        public async Task<string> StartOCR(string iso, string options, string uname = null, string pwd = null)
        {
            // Remote platform erase is attempted only on firmware major version 16 or later, and
            // only when AmtRemoteEnabled lists at least one entry.
            if (_amtClient.GeneralInfo.GetFWVersion().Major > 15)
            {
                if (_amtClient.RemotePlatformErase.AmtRemoteEnabled.Length > 0)
                {
                    try
                    {
                        // Enables OCR when it is off and reads the state back. If it is still off,
                        // or any of this throws, the call returns "ERROR blocked".
                        if (!_amtClient.RemotePlatformErase.IsRPEEnabledInAMT())
                        {
                            _amtClient.RemotePlatformErase.EnableOCR();
                            if (!_amtClient.RemotePlatformErase.IsRPEEnabledInAMT())
                            {
                                return "ERROR blocked";
                            }
                        }


                    }
                    catch
                    {
                        return "ERROR blocked";
                    }
                    using PETSocketLog log = new PETSocketLog(_amtClient);
                    await log.StartOCRLog();
                    string[] reszOptions = TransformParam(uname, pwd, options);

                    // One-time boot: the erase image runs only on the next boot.
                    _amtClient.RemotePlatformErase.SetNewOCR(iso, reszOptions, BootType.Onetime);
                    bool? endedSucc;
                    // Polls the log every 10 seconds until it reports an outcome (true or false)
                    // or cancellation is requested. No other timeout applies.
                    do
                    {
                        await Task.Delay(10 * 1000);
                        endedSucc = log.Ended;
                        if (endedSucc != null)
                        {
                            break;
                        }
                    } while (!_cancellationTokenSource.Token.IsCancellationRequested);

                    // On cancellation the BIOS lock and the erase enablement are left as they are
                    // here, and SUCCESS is returned. The finalizer is what cancels the token and
                    // undoes both.
                    if (!_cancellationTokenSource.Token.IsCancellationRequested)
                    {
                        // After the erase reports an outcome, the BIOS lock is released and remote
                        // platform erase is disabled again before the result is returned.
                        _amtClient.BootControl.SetNextBoot(BootOptionsFlags.DisableBIOSLock);
                        _amtClient.RemotePlatformErase.DisableRPEInAMT(BootEnabledState.Disable);
                        endedSucc = log.Ended;
                        return endedSucc.Value ? "SUCCESS" : "ERROR";
                    }
                    else
                    {
                        return "SUCCESS";
                    }
                }
                else
                {
                    Logger.LogInfo($"OCR Not found)");
                    return "ERROR not Found";
                }
            }
            else
            {
                Logger.LogInfo($"Version low)");
                return "ERROR";
            }

        }
        /// <summary>
        /// Builds the option list for the erase boot. For example, uname "a", pwd "b", option "x,y"
        /// gives ["Username=a", "Password=b", "x", "y"]. A password is ignored without a user name.
        /// With nothing to add, the result is null rather than an empty array.
        /// </summary>
        private string[] TransformParam(string uname, string pwd, string option)
        {
            List<string> input = new List<string>();
            if (uname != null)
            {
                input.Add("Username=" + uname);
                if (pwd != null)
                {
                    input.Add("Password=" + pwd);
                }
            }

            if (option != null)
            {
                if (option.Contains(','))
                {
                    input.AddRange(option.Split(','));
                }
                else
                {
                    input.Add(option);
                }
            }
            if (input.Count > 0)
            {
                return input.ToArray();
            }
            else
            {
                return null;
            }

        }

        /// <summary>
        /// Releases the BIOS lock. Disabling remote platform erase is best effort, and its failure
        /// is ignored.
        /// </summary>
        public void Unconfigure()
        {
            if (_amtClient != null)
            {
                _amtClient.BootControl.SetNextBoot(BootOptionsFlags.DisableBIOSLock);
                try
                {
                    _amtClient.RemotePlatformErase.DisableRPEInAMT(BootEnabledState.Disable);
                }
                catch { }
            }
        }

        /// <summary>
        /// Runs on the finalizer thread. It repeats the unconfigure steps without catching
        /// exceptions, and then cancels any pending erase wait.
        /// </summary>
        ~HLApiController()
        {
            if (_amtClient != null)
            {
                _amtClient.BootControl.SetNextBoot(BootOptionsFlags.DisableBIOSLock);
                _amtClient.RemotePlatformErase.DisableRPEInAMT(BootEnabledState.Disable);
                _cancellationTokenSource.Cancel();
            }
        }
    }
}

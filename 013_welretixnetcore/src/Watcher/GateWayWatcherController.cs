using welreTix.netcore.Data;
using welreTix.netcore.DeviceInfo.HardwareLibrary;
using welreTix.netcore.Interfaces;
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Threading.Tasks;

namespace welreTix.netcore.Watcher
{
    public class GateWayWatcherController
    {
        private bool _lock;
        public List<SlaveDeviceDto> Devices { get; private set; }


        //Comandler
        public async Task AddDevice(List<SlaveDeviceDto> deviceDto)
        {
            // Waits in 2-second steps while _lock is true, which only happens while Execute is
            // looping. The delay runs at least once even if _lock is already clear.
            do
            {
                await Task.Delay(2000);
            } while (_lock);
            // Replaces the whole list rather than adding to it; Execute loops over a copy.
            Devices = deviceDto;
        }

        //Comandler
        public async Task RemoveDevice(SlaveDeviceDto deviceDto)
        {
            do
            {
                await Task.Delay(2000);
            } while (_lock);
            // Exceptions are swallowed, so a null Devices list or a failed removal leaves the list
            // unchanged with no signal.
            try
            {
                Devices.Remove(deviceDto);
            }
            catch { }
        }

        /// <summary>
        /// Returns the ids of devices that answered a ping or whose new address was found. Devices
        /// whose moved address is reported to the server are counted as reachable.
        /// </summary>
        public List<Guid> Execute()
        {
            List<Guid> pingDevices = new();
            List<SlaveDeviceDto> changedDevices = new();

            // Closes the window that AddDevice and RemoveDevice wait for until the loop ends.
            _lock = true;
            foreach (var device in (Devices ?? new List<SlaveDeviceDto>()).ToArray())
            {
                if (Ping(device.IpAdress)) // If its online
                {
                    // Only a static entry with a known MAC and Subnet above 1 skips the address
                    // lookup. Every other online device has its MAC checked.
                    if (!device.IsDhcp && !string.IsNullOrEmpty(device.MacAddress) && device.Subnet > 1) //IP is not Dynmamic // or is not Local host (class C network)
                    {
                        pingDevices.Add(device.DeviceId); //no ip change behavior needed
                    }
                    else
                    {
                        //Check IP Adress 
                        string arpIp = null;
                        try
                        {
                            arpIp = IpTransformation.GetMacAddress(device.IpAdress);
                        }
                        catch (Exception) { }
                        // A lookup that throws or returns empty counts as unchanged, so the device
                        // still goes to the else branch and is counted as online.
                        if (!string.IsNullOrEmpty(arpIp) && arpIp != device.MacAddress)
                        {
                            //if the currently stored ip adress is not the same anymore
                            var ip = GetIp(device);
                            if (!string.IsNullOrEmpty(ip))
                            {
                                pingDevices.Add(device.DeviceId);
                                // The copy is always marked IsDhcp true, even when the stored
                                // entry was not DHCP.
                                changedDevices.Add(
                                        new SlaveDeviceDto()
                                        {
                                            DeviceId = device.DeviceId,
                                            IpAdress = ip,
                                            MacAddress = device.MacAddress,
                                            IsDhcp = true,
                                            Subnet = device.Subnet
                                        }
                                    );
                            }
                        }
                        else
                        {
                            pingDevices.Add(device.DeviceId);
                        }

                    }
                }
                else //Device is not online at the moment
                {
                    //Check if its an dynamic ip //no local
                    if (device.IsDhcp && !string.IsNullOrEmpty(device.MacAddress) && device.Subnet > 1)
                    {
                        // An offline DHCP device is searched for by its MAC. If nothing is found,
                        // it is left out of the returned ids.
                        var ip = GetIp(device);
                        if (!string.IsNullOrEmpty(ip))
                        {
                            pingDevices.Add(device.DeviceId);
                            changedDevices.Add(
                                    new SlaveDeviceDto()
                                    {
                                        DeviceId = device.DeviceId,
                                        IpAdress = ip,
                                        MacAddress = device.MacAddress,
                                        IsDhcp = true,
                                        Subnet = device.Subnet
                                    }
                                );
                        }
                    }

                }
            }

            _lock = false;

            //send changed Ip adresses to the server
            if (changedDevices.Count > 0)
            {
                // Only called when at least one address changed. The returned value is not used.
                GlobalData.hardwareRestClient.UpdateSlaves(changedDevices);
            }


            return pingDevices;
        }

        /// <summary>
        /// Any exception from Send, such as an unresolvable address, counts as offline.
        /// </summary>
        private bool Ping(string address)
        {
            Ping pinger = new Ping();
            PingReply reply = null;
            try
            {
                reply = pinger.Send(address);
            }
            catch
            {
                return false;
            }
            if (reply != null)
            {
                return reply.Status == IPStatus.Success;
            }
            else
            {
                return false;
            }

        }


        public string GetIp( SlaveDeviceDto slave)
        {
            return IpTransformation.GetIpAdressFromMac(slave.IpAdress, slave.MacAddress,slave.Subnet);
        }
    }
}

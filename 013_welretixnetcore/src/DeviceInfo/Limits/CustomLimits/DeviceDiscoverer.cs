/*
 * Finds the SNMP version each device answers to by sending discovery requests with the community
 * "public" to port 161 of the configured discovery address, first as V1, then V2, then V3. The
 * AgentFound handler queues each responding address. After each round, RetriveDevices gives the
 * round's version to the matching device, or records the address with that version as an extra
 * device. A later round runs only while some device still has no code or no SNMP requests.
 */
using System.Collections.Concurrent;
using System.Net;
using welreTix.netcore.DeviceInfo.HardwareLibrary.Snmp.Base;
using welreTix.netcore.DeviceInfo.HardwareLibrary.Snmp.Messaging;
using welreTix.netcore.Data;
using welreTix.netcore;
using Microsoft.Extensions.Logging;

namespace welreTix.netcore.DeviceInfo.Limits.CustomLimits
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using HardwareLibrary.Snmp.Enums;

    /// <summary>
    /// In this class Discover what snmp devices answer on the network and assign the snmp version to them
    /// </summary>
    internal class DeviceDiscoverer
    {
        /// <summary>
        /// Filled by the AgentFound handler and drained by RetriveDevices after each round.
        /// </summary>
        private ConcurrentQueue<string> values = new ConcurrentQueue<string>();
        private List<DeviceToPing> _deviceToPings = new List<DeviceToPing>();
        /// <summary>
        /// Responding addresses that match no device with SNMP requests, paired with the version of
        /// the round that found them.
        /// </summary>
        private ConcurrentQueue<(string adress, VersionCode version)> _anotherDevices = new ConcurrentQueue<(string adress, VersionCode version)>();
        /// <summary>
        /// Version of the round in progress, given to each address that RetriveDevices dequeues.
        /// </summary>
        private VersionCode _code;

        /// <summary>
        /// Method for discovering all devices and maintaining them
        /// </summary>
        /// <param name="devices">list of snmp devices</param>
        internal async Task InitStart(List<DeviceToPing> devices)
        {
            if (devices.Count > 0)
            {
                _deviceToPings = devices;
                _code = VersionCode.V1;
                var discoverer = new Discoverer();
                discoverer.AgentFound += Discoverer_AgentFound;
                try
                {
                    // Exceptions from a round are swallowed, so the replies already queued are
                    // still processed and the next round can still run.
                    await Task.Run(async () => await discoverer.DiscoverAsync(VersionCode.V1, new IPEndPoint(GlobalData.SnmpDiscoveryAddress, 161), new OctetString("public"), 15000));
                }
                catch (Exception ex)
                {

                }
                // Returns early once every device has both a code and SNMP requests.
                if (!RetriveDevices())
                    return;

                _code = VersionCode.V2;
                try
                {
                    await Task.Run(async () => await discoverer.DiscoverAsync(VersionCode.V2, new IPEndPoint(GlobalData.SnmpDiscoveryAddress, 161), new OctetString("public"), 15000));
                }
                catch (Exception ex)
                {

                }
                if (!RetriveDevices())
                    return;

                // V3 is the last attempt, so what RetriveDevices returns after it is not needed.
                _code = VersionCode.V3;
                try
                {
                    await Task.Run(async () => await discoverer.DiscoverAsync(VersionCode.V3, new IPEndPoint(GlobalData.SnmpDiscoveryAddress, 161), new OctetString("public"), 15000));
                }
                catch (Exception ex)
                {

                }
                RetriveDevices();
            }
        }

        internal List<DeviceToPing> GetDevives() => _deviceToPings;

        internal List<(string adress, VersionCode version)>? GetOtherValue()
        {
            if (_anotherDevices.Count > 0)
                return _anotherDevices.ToArray().ToList();
            else
                return null;
        }

        /// <summary>
        /// Method for trying to assign ip to devices and check if it works
        /// </summary>
        /// <returns>there are still unresolved ips or not</returns>
        private bool RetriveDevices()
        {

            while (values.Count > 0)
            {
                if (values.TryDequeue(out var val))
                {
                    // A device matches only when its DeviceLink equals the address and it has SNMP
                    // requests; the match does not check whether the device already has a code.
                    var device = _deviceToPings.FirstOrDefault(y => y.DeviceLink == val && y.Requests != null && y.Requests.Snmps != null && y.Requests.Snmps.Count > 0);
                    if (device != null)
                        device.SetCode(_code);
                    else
                        _anotherDevices.Enqueue((val, _code));
                }
            }

            // Example: one device set to V1 plus one device with no SNMP requests gives true, so
            // the next round runs; a device with no requests keeps this true through all three
            // rounds.
            return _deviceToPings.Any(y => y.GetCode() == null || y.Requests == null || y.Requests.Snmps == null || y.Requests.Snmps.Count == 0);
        }

        private void Discoverer_AgentFound(object? sender, AgentFoundEventArgs e)
        {
            if (e.Variable != null)
                GlobalData.logger.LogError("variable to ip " + e.Agent.Address.ToString() + " var is " + e.Variable.ToString());
            // Stored as a string so it can be compared with DeviceLink.
            values.Enqueue(e.Agent.Address.ToString());
        }
    }
}

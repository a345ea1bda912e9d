using System;
using System.Diagnostics;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Microsoft.Extensions.Logging;

namespace welreTix.netcore.Controller
{
    /// <summary>
    /// Power functions of the agent: wake-on-LAN for other devices, hibernate and standby settings.
    /// Partial: other power members stand in their own piece.
    /// </summary>
    public partial class PowerManagementController
    {
        private readonly ILogger _logger;

        public PowerManagementController(ILogger logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Sends the magic packet (6 x 0xFF, then the MAC 16 times) as UDP broadcast to ip:port.
        /// </summary>
        public bool SendWakeOnLan(PhysicalAddress mac, IPAddress ip, int port)
        {
            byte[] macBytes = mac.GetAddressBytes();
            byte[] packet = new byte[6 + 16 * macBytes.Length];
            for (int i = 0; i < 6; i++)
            {
                packet[i] = 0xFF;
            }
            for (int i = 0; i < 16; i++)
            {
                Buffer.BlockCopy(macBytes, 0, packet, 6 + i * macBytes.Length, macBytes.Length);
            }

            try
            {
                using (UdpClient client = new UdpClient())
                {
                    client.EnableBroadcast = true;
                    client.Send(packet, packet.Length, new IPEndPoint(ip ?? IPAddress.Broadcast, port));
                }
                return true;
            }
            catch (Exception ex)
            {
                _logger?.LogError("SendWakeOnLan: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Switches hibernation on or off (powercfg /hibernate).
        /// </summary>
        public bool SetHibernateMode(bool enable)
        {
            return RunPowerCfg("/hibernate " + (enable ? "on" : "off"));
        }

        /// <summary>
        /// Off sets the standby timeouts (AC and DC) to never; on leaves them to the system default.
        /// </summary>
        public bool SetStandbyMode(bool enable)
        {
            if (enable)
            {
                return RunPowerCfg("/restoredefaultschemes");
            }
            return RunPowerCfg("/change standby-timeout-ac 0") && RunPowerCfg("/change standby-timeout-dc 0");
        }

        private bool RunPowerCfg(string arguments)
        {
            try
            {
                using (Process process = Process.Start(new ProcessStartInfo("powercfg", arguments)
                {
                    CreateNoWindow = true,
                    UseShellExecute = false
                }))
                {
                    process.WaitForExit();
                    return process.ExitCode == 0;
                }
            }
            catch (Exception ex)
            {
                _logger?.LogError("powercfg " + arguments + ": " + ex.Message);
                return false;
            }
        }
    }
}

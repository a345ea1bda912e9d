/*
 * Watches one network interface with SharpPcap, hands every captured TCP segment to a
 * TcpConnectionManager, and turns its found and closed callbacks into ConnectionGetted events.
 * Init must run first: it picks the device, wires the handlers, opens the device and starts
 * capture, while Stop only halts capture. Each event treats flow 0 as the client and flow 1 as the
 * server, and OnOpen tells opening events from closing ones.
 */
using welreTix.netcore;
using welreTix.netcore.DeviceInfo.HardwareLibrary.Connections;
using PacketDotNet;
using System;
using Microsoft.Extensions.Logging;
using System.Linq;
using SharpPcap;
using SharpPcap.LibPcap;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary.Sniffer
{
    public class ConnectionMonitor
    {
        private TcpConnectionManager _tcpConnectionManager;
        private ICaptureDevice dev;

        public event EventHandler<NewConnectionEventArgs> ConnectionGetted;

        public bool Init(string name)
        {
           
           
            // Device names are lowercased but the argument is not, so a name with capitals never
            // matches and Init returns false.
            dev = LibPcapLiveDeviceList.Instance
                       ?.FirstOrDefault(y => y.Name.ToLower() == name);

            if (dev != null)
            {
                dev.OnPacketArrival += DeviceOnPacketArrival;

                // The manager must exist before StartCapture, since DeviceOnPacketArrival calls it
                // for every TCP packet.
                _tcpConnectionManager = new TcpConnectionManager();
                _tcpConnectionManager.OnConnectionFound +=
                    HandleTcpConnectionManagerOnConnectionFound;

                try
                {
                    // The second argument is the read timeout in milliseconds.
                    dev.Open(
                        DeviceModes.Promiscuous | DeviceModes.DataTransferUdp | DeviceModes.NoCaptureLocal,
                        500);

                    dev.StartCapture();
                    return true;
                }
                catch (Exception ex)
                {
                    GlobalData.logger.LogError($@"start capture ex:" +ex.Message);
                    return false;
                }
            }

            return false;
        }
        public bool Stop()
        {
            try
            {
                
                // Returns true even when Init found no device, because the null-conditional skips
                // the call.
                dev?.StopCapture();
                
                return true;
            }
            catch (Exception ex)
            {
                GlobalData.logger.LogError($@"stop capture ex:" + ex.Message);
                return false;
            }
        }

        private void DeviceOnPacketArrival(
            object sender, PacketCapture e)
        {
            var rawPacket = e.GetPacket();

            Packet packet = Packet.ParsePacket(
                rawPacket.LinkLayerType,
                rawPacket.Data);

            // Extract yields null for packets without a TCP layer, and those are dropped here.
            TcpPacket tcp = packet.Extract<TcpPacket>();
            if (tcp != null)
            {
                _tcpConnectionManager.ProcessPacket(rawPacket.Timeval, tcp);
            }
        }

        void HandleTcpConnectionManagerOnConnectionFound(
            TcpConnection c)
        {

            NewConnectionEventArgs newConnectionEventArgs = new()
            {
                ServerIp = c.Flows[1]?.address?.ToString(),
                ClientIp = c.Flows[0]?.address?.ToString(),
                ClientPort = c.Flows[0]?.port,
                ServerPort = c.Flows[1]?.port,
                OnOpen = true
            };
            // Events are raised with a null sender.
            ConnectionGetted?.Invoke(null, newConnectionEventArgs);

            // Subscribing per connection lets its later close raise a matching closing event.
            c.OnConnectionClosed += HandleCOnConnectionClosed;
            
        }

        private void HandleCOnConnectionClosed(
            PosixTimeval timeval, 
            TcpConnection c, 
            TcpPacket tcp, 
            TcpConnection.CloseType closeType)
        {
            // Uses the same field mapping as the opening event, adding the close reason as the
            // enum's name.
            NewConnectionEventArgs newConnectionEventArgs = new()
            {
                ServerIp = c.Flows[1]?.address?.ToString(),
                ClientIp = c.Flows[0]?.address?.ToString(),
                ClientPort = c.Flows[0]?.port,
                ServerPort = c.Flows[1]?.port,
                OnOpen = false,
                CloseType = closeType.ToString()
            };

            ConnectionGetted?.Invoke(null, newConnectionEventArgs);
        }

       

    }
}

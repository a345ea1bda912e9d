/*
 * Listens for SNMP datagrams on UDP port 161 and filters them. Init only runs InitBaseConsole.
 * Start binds the socket and returns once a background receive loop is scheduled. The loop parses
 * each datagram against a registry built from the user field and selects messages from the decoded
 * batch by version, community and type. Cancelling the token passed to Start is what closes the
 * socket.
 */
using welreTix.netcore.DeviceInfo.HardwareLibrary.Snmp;
using welreTix.netcore.DeviceInfo.HardwareLibrary.Snmp.Base;
using welreTix.netcore.DeviceInfo.HardwareLibrary.Snmp.Enums;
using welreTix.netcore.DeviceInfo.HardwareLibrary.Snmp.Messaging;
using welreTix.netcore.DeviceInfo.HardwareLibrary.Snmp.Security;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace welreTix.netcore.Listener.Setters
{
    internal partial class SNMPSetter : ISetter
    {
        CancellationTokenSource _cancelationToken;
        /// <summary>
        /// The community a message must carry to pass the filter in the receive loop.
        /// </summary>
        OctetString @public = new OctetString("public");
        User user;

        public event Func<int, Task> UpdateTime;

        internal SNMPSetter(string name, string pwd, bool withTrap)
        {

        }

        public async Task<bool> Init()
        {
            InitBaseConsole();
            return true;
        }

        public async Task Start(CancellationToken token)
        {
            // Binds port 161 on every local interface; the UdpClient constructor throws if that
            // port is already in use.
            var endPoints = new IPEndPoint(IPAddress.Any, 161);
            var udp = new UdpClient(endPoints);
            // The loop checks the token only between datagrams, so closing the socket is what
            // releases a pending Receive.
            token.Register(() => udp.Close());
            _ = Task.Factory.StartNew(() =>
            {
                while (!token.IsCancellationRequested)
                {
                    IPEndPoint remoteIpEndPoint = null;
                    // Receive blocks until a datagram arrives or the socket is closed when the
                    // token is cancelled.
                    var buffer = udp.Receive(ref remoteIpEndPoint);
                    if (buffer != null)
                    {
                        IList<ISnmpMessage> snmp;
                        try
                        {
                            // A new registry holding only the user field is built for every
                            // datagram, so only that user's credentials can decode v3 messages.
                            snmp = MessageFactory.ParseMessages(buffer, 0, buffer.Length, new UserRegistry(new User[] { user }));
                        }
                        catch (Exception)
                        {
                            // A datagram that fails to parse is dropped, and the loop waits for
                            // the next one.
                            continue;
                        }

                        if (snmp != null && snmp.Count > 0)
                        {
                            for (int i = 0; i < snmp.Count; i++)
                            {
                                // Kept only when all four hold: version 3, community "public", not
                                // a GetNext request and not a GetBulk request.
                                if (snmp[i].Version == VersionCode.V3 && snmp[i].Community() == @public && !(snmp[i] is GetNextRequestMessage) && !(snmp[i] is GetBulkRequestMessage))
                                {
                                    // The as cast yields null when the message is not a
                                    // TrapV2Message.
                                    var b = snmp[i] as TrapV2Message;
                                }
                            }
                        }
                    }
                }
            }, token);
        }

        public async Task Stop()
        {

        }
    }

}

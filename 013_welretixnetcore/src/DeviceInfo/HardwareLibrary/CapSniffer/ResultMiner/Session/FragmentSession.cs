/*
 * Collects TCP segments of one connection in a queue, bounded by the count passed to the
 * constructor. TryAdd admits a packet from its exact flags value and counts every packet that gets
 * past the SYN and RST checks. A RST cancels the session's CancellationTokenSource. StartQueue
 * polls the queue and waits 10 ms whenever it is empty.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using PacketDotNet;
using welreTix.netcore.DeviceInfo.HardwareLibrary.CapSniffer.ResultMiner.ServiceBase;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary.CapSniffer.ResultMiner.Session
{
    internal class FragmentSession
    {
        private int _packetCount;
        private int _maxPacketCount;
        
   
        private bool _Acks;
        private bool _isStarted;
        private bool _SynAskReceived;
        private bool _AskReceived;
    
        private Queue<TcpPacket> _packets = new();
        CancellationTokenSource source = new CancellationTokenSource();
        internal FragmentSession(int maxSize, byte sslType)
        {
            _maxPacketCount = maxSize;
            _packetCount = 0;
            _isStarted = false;

        }
        private bool TryAdd(TcpPacket packet, IPPacket packetIp)
        {
            // Flags are compared as whole values, and 2 is a bare SYN, so only the first bare SYN
            // starts the session and any later one is rejected. SYN+ACK (18) is treated as an
            // ordinary packet.
            if (packet.Flags == 2)
            {
                if (!_isStarted)
                {
                    _isStarted = true;
                    
                }
                else
                {
                    return false;
                }
            }else if (packet.Flags == 17)
            {
                    _AskReceived= true;
            }
            //reset packet
            if (packet.Reset)
            {
                source.Cancel();
                return false;
            }
            _packetCount++;
            // The count is raised before the test, so with maxSize 3 the first two packets queue,
            // and later ones queue only if FIN is set. The method returns true for FIN+ACK (17) or
            // a bare FIN (1).
            if (_packetCount < _maxPacketCount||packet.Finished)
            {
                
                _packets.Enqueue(packet);
                return packet.Flags == 17 || packet.Flags == 1;
            }
            return false;
        }
        public async Task StartQueue()
        {
            var length=0;
            while (length<_maxPacketCount)
            {
                if (_packets.TryDequeue(out var segment))
                {
                  var segmentData=  segment.PayloadData;
                    if (segmentData?.Length == 0)
                        continue;
                    continue;
                }

                await Task.Delay(10);
            }
        }

    
    }

}

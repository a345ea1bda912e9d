/*
 * Wraps a public MemoryStream that the constructor creates empty; a default MsgStr value leaves it
 * null.
 */
using System.IO;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary.CapSniffer.ResultMiner.Session
{
    public struct MsgStr
    {
        public MemoryStream _stream;
        public MsgStr(int size)
        {
            _stream = new MemoryStream();
        }
        public void Set(uint tcpSequenceNumber, byte[] tcpSegmentData)
        {
            
        }
    }
}

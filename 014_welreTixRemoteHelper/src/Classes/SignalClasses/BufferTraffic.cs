/*
 * Holds incoming and outgoing message limits, both defaulting to 150,000 in the constructor.
 */
using System.CodeDom;

namespace welreTix.RemoteHelper.Classes.SignalClasses
{
    public class BufferTraffic
    {
        public double MaxIngoingMessage { get; set; }
        public double MaxOutGoingMessage { get; set; }

        public BufferTraffic()
        {
            MaxIngoingMessage = 150_000; 
            MaxOutGoingMessage = 150_000; 
        }
    }
}

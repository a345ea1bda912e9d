/*
 * Event data carrying a received object as bytes, plus an integer type.
 */
using System;

namespace welreTix.netcore.Data.RemoteObjects.Signalling
{
    public class ObjectReceivedEventArgs : EventArgs
    {
        public byte[] Object { get; set; }

        public int ObjectType { get; set; }
    }
}

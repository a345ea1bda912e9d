/*
 * Holds a message text with the time it was last received.
 */
using System;

namespace welreTix.RemoteHelper.Classes.IotHelper
{
    internal class BrokenMessage
    {
        public DateTime LastReceivedTimeStamp { get; set; }
        public string Message { get; set; }
    }
}

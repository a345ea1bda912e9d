/*
 * Describes how a stream ended: a stop flag, a timestamp and error text.
 */
using System;

namespace welreTix.RemoteHelper.Classes.IotHelper
{
    internal class EndMessage
    {
        public bool IsStoped { get; set; }
        public DateTime DateStamp { get; set; }
        public string ErrorMessage { get; set; }
    }
}

/*
 * Event data holding an error text and a boolean Side flag.
 */
using System;

namespace welreTix.netcore.Data.RemoteObjects.Signalling
{
    public class ErrorEventArgs : EventArgs
    {
        public string Error { get; set; }

        public bool Side { get; set; }
    }
}

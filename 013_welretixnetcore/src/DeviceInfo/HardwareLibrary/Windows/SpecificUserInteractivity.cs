/*
 * Partial implementation of IUserInteractivity; this part only stores the thread value passed to
 * its constructor.
 */
using welreTix.netcore.Data.RemoteObjects;
using System;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary.Windows
{
    public partial class SpecificUserInteractivity : IUserInteractivity
    {
        private nint _threadId = nint.Zero;

        public SpecificUserInteractivity(nint thread)
        {
            _threadId = thread;
        }
    }
}

/*
 * Wraps a device message with a load flag and an optional error code and text.
 */
using System;

namespace welreTix.RemoteHelper.Classes.SignalClasses.BasicDevice
{
    public class BasicDeviceAnswerModel
    {
        public BasicDeviceMessageModel Message { get; set; }
        public bool CanBeLoaded { get; set; }
        public ExceptionMessage Exception { get; set; }
    }
}

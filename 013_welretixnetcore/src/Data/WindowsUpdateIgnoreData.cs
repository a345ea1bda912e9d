using System;

namespace welreTix.netcore.Data
{
    /// <summary>
    /// An update the technician chose to ignore on this device.
    /// </summary>
    public class WindowsUpdateIgnoreData
    {
        public Guid UpdateId { get; set; }
        public string UpdateName { get; set; }
        public string UpdateDescription { get; set; }
    }

    /// <summary>
    /// An update whose installation is to be started again.
    /// </summary>
    public class WindowsUpdateRestartData
    {
        public string UpdateName { get; set; }
    }
}

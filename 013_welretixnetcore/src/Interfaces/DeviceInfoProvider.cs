using System.Collections.Generic;
using welreTix.netcore.Data;

namespace welreTix.netcore.Interfaces
{
    /// <summary>
    /// Answer shapes for device lists the backend provides.
    /// </summary>
    public static class DeviceInfoProvider
    {
        public enum ResultType
        {
            Success,
            Error
        }

        /// <summary>
        /// The devices of this device's customer, or why there are none.
        /// </summary>
        public class DevicesResult
        {
            public ResultType Result { get; set; }
            public string ResultMessage { get; set; }
            public List<DeviceDto> DeviceList { get; set; }
        }
    }
}

using welreTix.netcore.TestOnly.SSHCommunication.SecurePointUTMModels;

namespace welreTix.netcore.Data
{
    /// <summary>
    /// New data of a basic device the gateway watches, sent to the backend as it is.
    /// </summary>
    public class UpDateBasicDeviceDto
    {
        public Guid DeviceId { get; set; }

        public BasicInfo BasicInfo { get; set; }

        /// <summary>
        /// The state read from the device over SSH, for the device it was read from.
        /// </summary>
        public static UpDateBasicDeviceDto Create(BasicInfo basicInfo)
        {
            return new UpDateBasicDeviceDto { DeviceId = basicInfo.DeviceId, BasicInfo = basicInfo };
        }
    }
}

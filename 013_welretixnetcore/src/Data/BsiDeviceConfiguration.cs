namespace welreTix.netcore.Data
{
    /// <summary>
    /// BSI questionnaire configuration of this device: the categories whose elements are fetched.
    /// </summary>
    public class BsiDeviceConfiguration
    {
        public Guid DeviceId { get; set; }
        public List<string> Categories { get; set; }
    }
}

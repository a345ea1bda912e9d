namespace welreTix.netcore.Data
{
    /// <summary>
    /// BSI check state of the device, sent to the backend as it is.
    /// </summary>
    public class BsiDeviceStatus
    {
    }
}

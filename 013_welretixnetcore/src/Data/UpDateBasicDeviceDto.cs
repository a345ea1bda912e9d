namespace welreTix.netcore.Data
{
    /// <summary>
    /// New data of a basic device the gateway watches, sent to the backend as it is.
    /// </summary>
    public class UpDateBasicDeviceDto
    {
    }
}

namespace welreTix.netcore.Controller
{
    /// <summary>
    /// What the OCR script is told about this device and user.
    /// </summary>
    public class NotifyResultRequest
    {
        public NotifyResultRequestInHere InHere { get; set; }
    }

    public class NotifyResultRequestInHere
    {
        public string PIID { get; set; }
        public string RawDeviceID { get; set; }
    }

    /// <summary>
    /// Bytes handed to an identity reader and read back as text.
    /// </summary>
    public class ByteArrayWrapper
    {
        public byte[] Data { get; set; }
        public string DataString { get; set; }
    }
}

namespace welreTix.netcore.Com
{
    /// <summary>
    /// The public part of the device's RSA key, as it is sent to the backend.
    /// </summary>
    public class RemoteKey
    {
        public byte[] Exponent { get; set; }
        public byte[] Modulo { get; set; }
    }
}

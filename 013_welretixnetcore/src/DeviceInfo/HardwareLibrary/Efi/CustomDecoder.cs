namespace welreTix.netcore.DeviceInfo.HardwareLibrary.Efi
{
    /// <summary>
    /// A Decoders that changes some binarys content after reading them from their provided stream
    /// </summary>
    public interface CustomDecoder
    {
        /// <summary>
        /// converts a given byte array into another
        /// </summary>
        /// <param name="src">the original bytearray</param>
        /// <returns>the converted bytearray</returns>
        byte[] Decode(byte[] src);
    }
}

using System.Text;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary
{
    /// <summary>Text carried in packet payloads.</summary>
    internal static class ByteConverter
    {
        /// <summary>The bytes as UTF-8 text (ASCII is a part of it), without trailing NULs; "" for null.</summary>
        internal static string ReadString(byte[] data)
        {
            return data == null ? string.Empty : Encoding.UTF8.GetString(data).TrimEnd('\0');
        }
    }
}

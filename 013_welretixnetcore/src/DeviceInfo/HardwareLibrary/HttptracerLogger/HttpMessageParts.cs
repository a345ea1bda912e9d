/*
 * Flags naming which parts of an HTTP message to handle, combinable with bitwise OR.
 */
namespace welreTix.netcore.DeviceInfo.HardwareLibrary.HttptracerLogger
{
    /// <summary>
    /// Enumeration of the parts of an http message.
    /// </summary>
    [Flags]
    public enum HttpMessageParts
    {
        Unspecified = 0b000000,
        /// <summary>
        /// None is bit 1 rather than zero, so it differs from Unspecified and can be tested with
        /// HasFlag.
        /// </summary>
        None = 0b000001,
        RequestBody = 0b000010,
        RequestHeaders = 0b000100,
        ResponseBody = 0b001000,
        ResponseHeaders = 0b010000,
        RequestCookies = 0b100000,
        RequestAll = HttpMessageParts.RequestBody | HttpMessageParts.RequestHeaders | HttpMessageParts.RequestCookies,
        ResponseAll = HttpMessageParts.ResponseBody | HttpMessageParts.ResponseHeaders,
        /// <summary>
        /// RequestAll is 38 and ResponseAll 24, so All is 0b111110 (62), which leaves out the None
        /// bit.
        /// </summary>
        All = HttpMessageParts.RequestAll | HttpMessageParts.ResponseAll
    }
}

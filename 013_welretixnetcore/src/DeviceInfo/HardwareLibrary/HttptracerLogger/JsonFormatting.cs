/*
 * Flags choosing indentation for request and response JSON; IndentAll is 0b11 (3), with both bits
 * set.
 */
namespace welreTix.netcore.DeviceInfo.HardwareLibrary.HttptracerLogger
{
    /// <summary>
    /// Enumeration of json formatting.
    /// </summary>
    [Flags]
    public enum JsonFormatting
    {
        None = 0b00,
        IndentRequest = 0b01,
        IndentResponse = 0b10,
        IndentAll = JsonFormatting.IndentRequest | JsonFormatting.IndentResponse
    }
}

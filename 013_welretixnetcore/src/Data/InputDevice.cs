/*
 * Describes one input device by type text, whether it is integrated, and its touch point count.
 */
using System.Text.Json.Serialization;

namespace welreTix.netcore.Data
{
    public class InputDevice
    {
        public string InputDeviceType { get; set; }
        public bool InputDeviceIntegrated { get; set; }
        public int InputDeviceTouchPoints { get; set; }
    }
}

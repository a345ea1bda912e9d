/*
 * One pointer device: its type name, whether it is built in, and its maximum contact count.
 */
namespace welreTix.userSessionHelper.Data
{
    public class InputDevice
    {
       public string InputDeviceType { get; set; }
       public bool InputDeviceIntegrated { get; set; }
       public int InputDeviceTouchPoints { get; set; }
    }
}

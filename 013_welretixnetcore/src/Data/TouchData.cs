/*
 * Holds a touch point count and a list of InputDevice entries.
 */
using System.Collections.Generic;

namespace welreTix.netcore.Data
{
    public class TouchData
    {
        public int AvailableTouchPoints { get; set; }
        public List<InputDevice> AvailableInputDevices { get; set; }
    }
}

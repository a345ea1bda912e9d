/*
 * Holds an open flag, a numeric Art value and a context string.
 */
namespace welreTix.RemoteHelper.Classes.SignalClasses.BasicDevice
{
    public class BasicDeviceMessageModel
    {
        public bool ToOpen { get; set; }

        public int Art { get; set; }
        
        public string Context { get; set; }
    }
}

/*
 * Wraps a KeyEvent together with an integer Setted value.
 */
namespace welreTix.netcore.Data.RemoteObjects.RemoteEnums
{
    public class KeyStepped
    {
        public KeyEvent Key { get; set; }

        public int Setted { get; set; }
    }
}

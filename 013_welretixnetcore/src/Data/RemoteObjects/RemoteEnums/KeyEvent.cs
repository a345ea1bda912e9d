/*
 * Pairs a one-byte key code with whether the key is pressed.
 */
namespace welreTix.netcore.Data.RemoteObjects.RemoteEnums
{
    public class KeyEvent
    {
        public byte Code { get; set; }

        public bool IsPressed { get; set; }
    }
}

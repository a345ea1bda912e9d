/*
 * Pairs an integer key value with whether the key is pressed.
 */
namespace welreTix.netcore.Data.RemoteObjects.Signalling
{
    public class KeyBoardModel
    {
        public int Key { get; set; }

        public bool IsPressed { get; set; }
    }
}

namespace welreTix.netcore.Interfaces
{
    /// <summary>
    /// The action-button worker (Bluetooth puck, keypad).
    /// </summary>
    public interface IActionButtonHelper
    {
        void Start();
        void Stop();
        void Restart();
    }
}

/*
 * Energy saver state, with Unknown (0) kept separate from On and Off.
 */
namespace welreTix.netcore.Data
{
    public enum EnergySaverMode
    {
        Unknown,
        On,
        Off
    }
}

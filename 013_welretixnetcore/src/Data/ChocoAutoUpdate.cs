/*
 * Update schedule choices, with SystemStart as value 0 and TwoHours as value 3.
 */
namespace welreTix.netcore.Data
{
    public enum ChocoAutoUpdate
    {
        SystemStart,
        SixHours,
        FourHours,
        TwoHours
    }
}

/*
 * Distributor choices, lowercase terra at 0 and other last at 2.
 */
namespace welreTix.netcore.Data
{
    public enum Distributor
    {
        terra,
        TAROX,
        other
    }
}

/*
 * Runtime types numbered Hours 0, Days 1 and Months 2.
 */
namespace welreTix.netcore.Enum
{
    public enum TempOrRentDeviceMappingRuntimeType
    {
        Hours,

        Days,

        Months
    }
}

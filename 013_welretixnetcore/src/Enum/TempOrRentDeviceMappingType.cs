/*
 * Mapping kinds numbered Temporary 0 and Rent 1.
 */
namespace welreTix.netcore.Enum
{
    public enum TempOrRentDeviceMappingType
    {
        Temporary,

        Rent
    }
}

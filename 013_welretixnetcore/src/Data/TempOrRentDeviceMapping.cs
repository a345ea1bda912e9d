/*
 * Runtime units Day through Year, and mapping kinds None, Loan, Rent and ASUS.
 */
namespace welreTix.netcore.Data
{
    public enum TempOrRentDeviceMappingRuntimeType
    {
        Day,
        Week,
        Month,
        Year
    }

    public enum TempOrRentDeviceMappingType
    {
        None,
        Loan,
        Rent,
        ASUS
    }
}

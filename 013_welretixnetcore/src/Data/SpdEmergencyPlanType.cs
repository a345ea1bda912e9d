/*
 * Scope of an emergency plan: Reseller, Customer or Device, numbered 0 to 2.
 */
namespace welreTix.netcore.Data
{
    public enum SpdEmergencyPlanType
    {
        Reseller,
        Customer,
        Device
    }
}

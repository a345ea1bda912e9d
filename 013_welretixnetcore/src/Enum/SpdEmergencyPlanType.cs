/*
 * Plan types numbered CustomerManaged 0, DriveManaged 1 and DeviceManaged 2.
 */
namespace welreTix.netcore.Enum
{
    public enum SpdEmergencyPlanType
    {
        CustomerManaged,

        DriveManaged,

        DeviceManaged
    }
}

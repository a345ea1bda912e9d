/*
 * Emergency plan trigger source: Thirdparty (0) or TDT (1).
 */
namespace welreTix.netcore.Data
{
    public enum SpdEmergencyPlanTriggerType
    {
        Thirdparty,
        TDT
    }
}

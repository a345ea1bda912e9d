namespace welreTix.netcore.Data
{
    /// <summary>
    /// The emergency plan triggers the backend offers this device; passed on as received.
    /// </summary>
    public class AvailableEmergencyPlanTriggerDto
    {
    }
}

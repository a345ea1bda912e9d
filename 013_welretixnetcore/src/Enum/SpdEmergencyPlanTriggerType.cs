/*
 * Trigger sources numbered Attachment 0 and Webchecker 1.
 */
namespace welreTix.netcore.Enum
{
    public enum SpdEmergencyPlanTriggerType
    {
        Attachment,

        Webchecker

    }
}

/*
 * Action button kinds: NotificationAction (0) or LinkAction (1).
 */
namespace welreTix.netcore.Data
{
    public enum DeviceActionButtonType
    {
        NotificationAction,
        LinkAction
    }
}

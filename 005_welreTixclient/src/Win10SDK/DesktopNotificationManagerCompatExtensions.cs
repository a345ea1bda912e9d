using System;
using Microsoft.Toolkit.Uwp.Notifications;

namespace welreTix.client.Win10SDK
{
    /// <summary>
    /// Whether toasts can be sent: the app's AUMID and COM activator are registered
    /// (GlobalData.RegisterAppForNotificationSupport, Windows 10 only). The toolkit's History
    /// throws until then.
    /// </summary>
    public static class DesktopNotificationManagerCompatExtensions
    {
        extension(DesktopNotificationManagerCompat)
        {
            public static bool IsBridgeConfigured()
            {
                try
                {
                    return DesktopNotificationManagerCompat.History != null;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }
    }
}

/*
 * Holds what a device action button shows and does. Its title, colours, Base64 icon and position
 * index set the button's look and order. The action itself is stored as JSON text whose meaning
 * depends on ActionButtonType.
 */
using welreTix.netcore.Data;

using System;

namespace welreTix.netcore.Data
{
    public class DeviceNotificationActionButtonInfo
    {
        public TicketCustomNotificationType NotificationType { get; set; }
        /// <summary>
        /// Defaults to null, so leaving it unset means no extra detail for the notification type.
        /// </summary>
        public string NotificationTypeAddition { get; set; } = null;
    }


    public class DeviceActionButtonDto
    {
        public Guid ButtonId { get; set; }
        public string Title { get; set; }
        public string BackgroundColor { get; set; }
        public string ForegroundColor { get; set; }
        public string IconBase64 { get; set; }
        public int Index { get; set; }
        public DeviceActionButtonType ActionButtonType { get; set; }
        public string ButtonActionJson { get; set; }
    }
}
